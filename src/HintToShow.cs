/*
 * Hint choices From, To and Any, numbered 0 to 2.
 */
using UnityEngine;

public enum HintToShow
{
	From,
	To,
	Any,
}

/*
 * Match effects Regular, RipHorizontal, RipVertical, Animation and Swap, numbered 0 to 4.
 */
using UnityEngine;

public enum MatchEffect
{
	Regular,
	RipHorizontal,
	RipVertical,
	Animation,
	Swap
}

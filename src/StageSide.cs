/*
 * Character stage layers Middleground, Foreground and Background, numbered 0 to 2.
 */
using UnityEngine;

public enum StageSide
{
	Char_Middleground,
	Char_Foreground,
	Char_Background
}

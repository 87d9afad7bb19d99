/*
 * Serializable tutorial step holding panels, an optional special action, and a flag for
 * randomising the board.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct TutorialSet
{
	public List<TutorialPanel> panels;

    public enum SpecialAction
    {
        None,
        InstantAbilityCharge,
    }
	public SpecialAction action;

    public bool randomiseBoardAfterNuf;
}

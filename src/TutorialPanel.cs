/*
 * Serializable settings for one tutorial step: panel, darkening mask, match conditions, extra
 * action and display delay.
 */
using UnityEngine;

[System.Serializable]
public class TutorialPanel {
	public enum SpecialAction {None, ContinueOnObstacle, ContinueExploration, WaitForAttackWarning}

	public GameObject panel;
	public GameObject darkenMask;
	public bool waitForMatchToContinue;
	public string customText = string.Empty;
	public Element waitForElementMatch = Element.Empty;
	public SpecialAction action;
	public float displayDelay;


	/// <summary>
	/// As an auto-property Unity does not serialize it, so it starts false.
	/// </summary>
	public bool MaskShown {
		get;
		set;
	}
}

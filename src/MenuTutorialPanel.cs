/*
 * Serializable data for one menu tutorial step: the panel shown, the button expected and an extra
 * action.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[System.Serializable]
public class MenuTutorialPanel {
	public enum SpecialAction {
		None,
		LevelSelectToAllySelect,
		AllySelectToLevelSelect,
		WaitForOrigamiUnlock,
		WaitForPaperPurchase,
		ShowNufPaper,
		ShowNotification
	}

	public GameObject panel;
	public Button buttonToPress;
	public string customText = string.Empty;
	/// <summary>
	/// None is the default, meaning no extra step.
	/// </summary>
	public SpecialAction action;
	public Transform alternatePointerHolder;
}

/*
 * Briefly disables every button in the scene when this object's button is clicked. After
 * UI.Inst.minButtonPressInterval seconds, it restores each button's previous enabled state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CustomUtils;

public class ButtonDisabler : MonoBehaviour
{

	public static bool ButtonsDisabled { get; set; }

	void Start() {
		GetComponent<Button> ().onClick.AddListener (DisableButtons);
	}

	Button[] sceneButtons; 
	bool[] buttonsEnabled;

	void DisableButtons() {
		// Non-null arrays mean a restore is pending, so repeat clicks do nothing until it has run.
		if (sceneButtons != null || buttonsEnabled != null) {
			return;
		}
		sceneButtons = FindObjectsOfType (typeof(Button)) as Button[];
		buttonsEnabled = new bool[sceneButtons.Length];
		for(int i=0; i< sceneButtons.Length; i++){
			// store prev state of button
			buttonsEnabled[i] = sceneButtons[i].enabled;
			// disable button.
			sceneButtons[i].enabled = false;
		}
		ButtonsDisabled = true;

		// Enable buttons again in minButtonPressInterval seconds
		Game.Inst.StartCoroutine (ZennoNix.Delay(UI.Inst.minButtonPressInterval, ()=>{ 
			for(int i=0; i< sceneButtons.Length; i++){
				// restore prev state of button
				sceneButtons[i].enabled = buttonsEnabled[i];
			}
			sceneButtons = null;
			buttonsEnabled = null;
			ButtonsDisabled = false;
		}));
	}
}

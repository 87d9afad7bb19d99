/*
 * Static front end for one generic popup. Trigger finds the instance on first use by its scene
 * path, plays "On" through its Panel, and on the next frame fills the header and body. Text is
 * localised with "Popup" as the second argument unless localise is false. Trigger also stores the
 * callback and sets button visibility. The dismiss button runs the stored callback once.
 */
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;

public class PopupGeneric : MonoBehaviour
{
    #region Singleton

    public static PopupGeneric instance;

    #endregion

    #region Delegates

    public delegate void OnPopupDismissed();

    #endregion

    #region Inspector Visible

    public Text header;
    public Text body;
    public GameObject button;

    #endregion

    #region Private Vars

    private OnPopupDismissed onPopupDismissed;

    #endregion

    #region Public Methods

    public static void Trigger (string headerText, string bodyText, OnPopupDismissed callback = null, bool localise = true, bool showButton = true)
    {
        if (instance == null) {
            instance = GameObject.Find ("UI/Canvas_HUD/UI_Container/Popup_Generic").GetComponent<PopupGeneric>();
        }


        instance.GetComponent<Panel>().Transition ("On");

        // Text and callback are applied a frame after the transition has activated the popup.
        Game.Inst.StartCoroutine (EdUtils.NextFrame (() => {
            instance.header.text = localise ? Localisation.Inst.GetLocalisedString (headerText, "Popup") : headerText;
            UpdateBody (bodyText, localise);
            instance.onPopupDismissed = callback;
            instance.button.SetActive (showButton);
        }));        
    }

    public static void UpdateBody(string bodyText, bool localise = true)
    {
        instance.body.text = localise ? Localisation.Inst.GetLocalisedString(bodyText, "Popup") : bodyText;
    }

    /// <summary>
    /// Deactivates the object directly, so Panel.PanelActive and BackStack are not updated.
    /// </summary>
    public static void Hide ()
    {
        instance.gameObject.SetActive (false);
    }

    public static void DisableButton ()
    {
        if (instance && instance.button) {
            instance.button.SetActive (false);
        }
    }

    public void OnDismissButtonPressed ()
    {
        Debug.Log ("Close popup");
        if (onPopupDismissed != null) {
            Debug.Log ("Dismiss event found");
            onPopupDismissed ();
            // Clearing after the call makes repeat presses do nothing until the next Trigger.
            onPopupDismissed = null;            
        }        
    }

    #endregion
}

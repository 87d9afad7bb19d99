/*
 * Lets a scene object drive several UI changes from one call: each listed panel plays its named
 * transition, then mapUiOn elements are shown and mapUiOff elements hidden. TransitionWithScreen
 * runs the same steps inside UI.Inst.TransitionScreen's callback.
 */
using UnityEngine;

public class PanelNotifier : MonoBehaviour
{
    [System.Serializable]
    public class PanelNotifyTarget
    {
        public string panelName;
        public string transitionName;
    }

    public PanelNotifyTarget[] panelNotifyTargets;
    public Map.UiElement[] mapUiOn;
    public Map.UiElement[] mapUiOff;

    public void Transition()
    {
        foreach (PanelNotifyTarget target in panelNotifyTargets) {
            // The panel name is parsed to a PanelID by PanelManager's string overload.
            PanelManager.Inst.Transition(target.panelName, target.transitionName);
        }

        foreach (Map.UiElement e in mapUiOn) {
            Map.Inst.ShowUi(e);
        }

        foreach (Map.UiElement e in mapUiOff) {
            Map.Inst.HideUi(e);
        }
    }

    public void TransitionWithScreen()
    {
        UI.Inst.TransitionScreen(() => { Transition(); });        
    }
}

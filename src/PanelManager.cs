/*
 * Singleton that gathers every child Panel, including inactive ones, and runs startup in a
 * coroutine one frame after Start. Startup either follows a debug start mode or shows
 * initialPanels, or initialSkipPanels when SkipTitle is set. On a SkipTitle return it also
 * restores the map. Every lookup by PanelID acts on each panel with that id. BackStack, filled by
 * Panel.Transition, is what BackButton unwinds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CustomUtils;

public class PanelManager : MonoSingleton<PanelManager>
{
    public List<Panel> Panels { get; set; }
    public PanelID[] initialPanels;
    public PanelID[] initialSkipPanels;
    public Stack<PanelID> BackStack { get; private set; }
    public bool Initialized { get; private set; }

    public static bool SkipTitle { get; set; }
    public static bool OpenLevelSelect { get; set; }

    CanvasGroup cg;
    bool defaultScreensEnabled = true;

    void Start()
    {
        BackStack = new Stack<PanelID>();
        StartCoroutine(InitCoroutine());
    }

    IEnumerator InitCoroutine()
    {
        // Disabling the component does not stop a running coroutine, so the rest of this setup
        // still runs.
        if (Initialized) {
            enabled = false;
        }
        AudioController.Play("Music_Map");
        Panels = new List<Panel>(GetComponentsInChildren<Panel>(true));
        // Waits one frame before the debug start or the panel transitions.
        yield return null;
        if (Game.Inst.debugStartMode == DebugStartMode.SkipToFirstLevel) {
            NUF.Inst.debugSkipNuf = true;            
            Story.Inst.debugSkipStory = true;
            Game.Inst.skipToLevel.StartImmediately();
        } else if (Game.Inst.debugStartMode == DebugStartMode.QuickMap) {
            NUF.Inst.debugSkipNuf = true;
            Story.Inst.debugSkipStory = true;
        } else if (defaultScreensEnabled) {
            foreach (Panel panel in Panels) {
                // A panel matching an id plays its default transition and ends the scan. Each
                // non-matching id checked before that sets the panel's CanvasGroup alpha to 0, so
                // unlisted panels end up hidden.
                foreach (PanelID id in SkipTitle ? initialSkipPanels : initialPanels) {
                    if (panel.id == id) {
                        panel.Transition(panel.defaultTransition);
                        break;
                    } else {
                        cg = panel.GetComponent<CanvasGroup>();
                        if (cg) {
                            cg.alpha = 0;
                        }
                    }
                }
            }                        

            // Returning to the map: refresh the star total, hide Title, and show the map UI unless
            // a gacha prompt is pending.
            if (SkipTitle) {
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, Map.Inst.TotalStars.ToString());
                SetActiveScreen(PanelID.Title, false);

                if (!NUF.PromptGatchaOnReturnToMap) {
                    Map.Inst.ShowBackUi();
                    Map.Inst.ShowBottomUi();
                    Map.Inst.ShowMapCurrencyUi();
                }                

                // When the unlocked chapter count is unchanged, the scroll reopens at the previous
                // chapter, and OpenLevelSelect reopens the last selected node's pre-play screen
                // once. Otherwise the map plays its "On" animation.
                if (SaveData.PrevUnlockedChapters == Levels.Inst.UnlockedChapters) { 
                    Map.Inst.anim.Play("Scroll_Idle", 0, 0f);
                    Game.Inst.currentChapter = SaveData.PrevChapter;
                    Map.Inst.OpenScroll();
                    Map.Inst.ShowBoxesUi ();
                    if (OpenLevelSelect) {
                        MapNode.PreviouslySelectedNode.Selected ();
                        OpenLevelSelect = false;
                    }
                } else {
                    Map.Inst.anim.Play("On", 0, 0f);
                }
            }

            // Initialized and the SkipTitle reset are set only in this branch.
            Initialized = true;
            SkipTitle = false;
        } else {
            // Runs only when defaultScreensEnabled is false: every panel plays "On".
            foreach (Panel panel in Panels) {
                panel.Transition("On");
            }
            defaultScreensEnabled = true;
        }
    }

    /// <summary>
    /// There is no early break, so every panel sharing the id transitions. The string overloads
    /// parse the id with ToEnum.
    /// </summary>
    public void Transition(PanelID panelId, string transitionName)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.Transition(transitionName);
            }
        }
    }

    public void Transition(string panelId, string transitionName)
    {
        Transition(panelId.ToEnum<PanelID>(), transitionName);
    }

    public void Transition(PanelID panelId)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.Transition(panel.defaultTransition);
            }
        }
    }

    /// <summary>
    /// "On" and "Off" go through Panel.Transition, so backButtonDismiss panels also push to and pop
    /// from BackStack.
    /// </summary>
    public void EnableScreen(PanelID panelId)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.Transition("On");
            }
        }
    }

    public void EnableScreen(string panelId)
    {
        EnableScreen(panelId.ToEnum<PanelID>());
    }

    public void DisableScreen(PanelID panelId)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.Transition("Off");
            }
        }
    }

    public void DisableScreen(string panelId)
    {
        DisableScreen(panelId.ToEnum<PanelID>());
    }

    /// <summary>
    /// Toggles the GameObject directly, leaving PanelActive, the animator and BackStack untouched.
    /// </summary>
    public void SetActiveScreen(PanelID panelId, bool active)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.gameObject.SetActive(active);
            }
        }
    }

    public void ResetTrigger(PanelID panelId, string trigger)
    {
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                panel.anim.ResetTrigger(trigger);
            }
        }
    }

    /// <summary>
    /// Returns the first panel with the id, or null when none has it.
    /// </summary>
    public Panel GetPanel(PanelID panelId)
    {        
        foreach (Panel panel in Panels) {
            if (panel.id == panelId) {
                return panel;
            }
        }
        return null;
    }

    public bool BackButton()
    {
        if (BackStack.Count > 0) {
            // The id is popped here first. The Panel.Transition("Off") below therefore finds a
            // different top and pops nothing more, since pushes never add an id twice.
            Panel panel = GetPanel(BackStack.Pop());
            // Ids containing "FPPPromo" close through PromoLadder instead of an "Off" transition.
            if (panel.id.ToString().Contains("FPPPromo")) {
                PromoLadder.Inst.HidePopup();
            } else {
                Transition(panel.id, "Off");
            }
            return true;
        }
        return false;
    }
}

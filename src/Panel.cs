/*
 * Animator-driven screen identified by a PanelID. Transition activates the object if needed, marks
 * the panel active and plays the named state from the start. For panels with backButtonDismiss,
 * Transition also keeps PanelManager's BackStack in step: "On" pushes the id and "Off" pops it.
 * DisablePanel deactivates the object and clears PanelActive.
 */
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;
using System;


public class Panel : MonoBehaviour
{
    public PanelID id;
    public Animator anim;
    public string defaultTransition;
    public GameObject[] enableObjectsOnEnable;
    public Puppet2D_SortingLayer icon;
    public bool backButtonDismiss;

    public bool PanelActive { get; private set; }
    bool transitioning;

    void Awake()
    {
        // Falls back to the Animator on the same object when none is assigned.
        if (anim == null) {
            anim = GetComponent<Animator>();
        }
    }

    public void Init ()
    {
        Transition (defaultTransition);
    }

    public void Transition(string transitionName)
    {
        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
        PanelActive = true;
        anim.Play(transitionName, 0, 0f);
        transitioning = true;
        if (backButtonDismiss) {
            // The push is skipped if the id is already anywhere in the stack. The pop needs this
            // id on top and more than one entry, so the bottom entry is never removed here.
            if (transitionName == "On" && !PanelManager.Inst.BackStack.Contains(id)) {
                PanelManager.Inst.BackStack.Push(id);                
            } else if (transitionName == "Off" && PanelManager.Inst.BackStack.Count > 1
                && PanelManager.Inst.BackStack.Peek() == id) {
                PanelManager.Inst.BackStack.Pop();
            }
        }
    }

    public void TransitionComplete ()
    {
        transitioning = false;
    }

    public void DisablePanel ()
    {                
        gameObject.SetActive(false);
        PanelActive = false;
    }

    void OnEnable()
    {        
        // Reactivates the listed objects every time this panel becomes enabled.
        enableObjectsOnEnable.ForEach(go => go.SetActive(true));            
    }
}

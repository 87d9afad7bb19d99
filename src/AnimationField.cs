/*
 * Registers the Animator on its object with RegisterDisplayField under its type key on first
 * enable; each string passed to UpdateField is set as a trigger on that Animator, and HideField
 * and ShowField switch the Animator's object off and on.
 */
using UnityEngine;

/// <summary>
/// Fires the trigger named by the value on the Animator on this object.
/// </summary>
public class AnimationField : UiHookup<AnimationField.DataField, Animator, string>
{
    public enum DataField
    {
        TitleScreen,
        FacebookInitialLogin,
        CurrentScore,
        TurnCounter,
        FoldsCounter,
        TargetBlockA,
        TargetBlockB,
        TargetBlockC,
        TargetBlockHolder,
        Helmets,
        Swords,
        Blasts,
        AbilityUnlock,
    }
    public DataField type;

    Animator anim;

    void OnEnable()
    {
        // The check keeps a second enable from registering the field again.
        if (!anim)
        {
            anim = GetComponent<Animator>();
            RegisterDisplayField(this, anim, type);
        }
    }

    public override void UpdateField(string trigger)
    {
        anim.SetTrigger(trigger);
    }

    public override void HideField()
    {
        anim.gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        anim.gameObject.SetActive(true);
    }
}

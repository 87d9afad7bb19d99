/*
 * Registers the UIAllyButton on its object with RegisterDisplayField under its type key; a variant
 * passed to UpdateField shows the button and initialises it with that variant, while null hides
 * it.
 */
using UnityEngine;

/// <summary>
/// Shows an ally on the UIAllyButton on this object; no ally hides the button.
/// </summary>
public class AllyIconField : UiHookup<AllyIconField.DataField, UIAllyButton, CharacterVariant>
{
    public enum DataField
    {
        Ally1,
        Ally2,
        Ally3,
        SelectedAlly,
    }
    public DataField type;

    UIAllyButton button;

    void OnEnable()
    {
        // Only the first enable registers, as button is still unset then; later enables skip it.
        if (!button)
        {
            button = GetComponent<UIAllyButton>();
            RegisterDisplayField(this, button, type);
        }
    }

    public override void UpdateField(CharacterVariant variant)
    {
        button.gameObject.SetActive(variant != null);
        if (variant != null)
        {
            button.Init(variant, true, false);
        }
    }

    public override void HideField()
    {
        button.gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        button.gameObject.SetActive(true);
    }
}

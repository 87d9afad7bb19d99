using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The floating number over a character: hits add up into one number (damage negative, heals
/// positive) until ResetCurrentValue starts a new count.
/// </summary>
public class UINumberPopup : MonoBehaviour
{
    public enum HitClass
    {
        Normal,
        Heal
    }

    public Text text;
    public Animator anim;

    public int CurrentValue { get; private set; }

    public void AddDamage(int amount, HitClass hitClass, Element element)
    {
        CurrentValue += amount;
        text.text = (CurrentValue > 0 ? "+" : "") + CurrentValue;
        anim.SetTrigger(hitClass.ToString());
    }

    public void ResetCurrentValue()
    {
        CurrentValue = 0;
    }
}

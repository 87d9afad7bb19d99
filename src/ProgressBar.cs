using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A health bar: the fill image slides toward value / max each frame.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    public Image fill;
    public float fillSpeed = 5;

    int maxValue = 1;
    int value;

    /// <summary>
    /// With fillUp the bar also jumps to full, as for a newly spawned character.
    /// </summary>
    public void SetMaxValue(int max, bool fillUp = false)
    {
        maxValue = max;
        if (fillUp)
        {
            SetValue(max, true);
        }
    }

    public void SetValue(int value, bool instant = false)
    {
        this.value = value;
        if (instant)
        {
            fill.fillAmount = (float)value / maxValue;
        }
    }

    void Update()
    {
        fill.fillAmount = Mathf.Lerp(fill.fillAmount, (float)value / maxValue, fillSpeed * Time.deltaTime);
    }
}

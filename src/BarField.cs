using CustomUtils;
using UnityEngine;

/// <summary>
/// Fills a bar by scaling its RectTransform along x by the value, 0 empty to 1 full.
/// </summary>
public class BarField : UiHookup<BarField.DataField, RectTransform, float>
{
    public enum DataField
    {
        LoadingProgress,
        PlayerHealth,
        AllyXp,
    }
    public DataField type;

    RectTransform bar;

    void OnEnable()
    {
        if (!bar)
        {
            bar = transform as RectTransform;
            RegisterDisplayField(this, bar, type);
        }
    }

    public override void UpdateField(float value)
    {
        bar.localScale = bar.localScale.SetX(value);
    }

    public override void HideField()
    {
        bar.gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        bar.gameObject.SetActive(true);
    }
}

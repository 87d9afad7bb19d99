/*
 * Shows a registered float value on a Slider, either snapping to it or easing toward it along
 * fillCurve, depending on the direction of change.
 */
using CustomUtils;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SliderField : UiHookup<SliderField.DataField, Slider, float>
{
    public enum DataField
    {
        TeamStrength
    }
    public DataField type;
    public AnimationCurve fillCurve;
    public bool animateUp, animateDown;

    Slider slider;
    private void OnEnable()
    {
        // The null check keeps re-enabling from registering the field a second time.
        if (!slider)
        {
            slider = GetComponent<Slider>();
            RegisterDisplayField(this, slider, type);
        }
    }
    IEnumerator fillCoroutine;
    float prevVal, tgtVal;
    public override void UpdateField(float val)
    {
        // A new value stops any fill still running, so the latest call sets the target.
        if (fillCoroutine != null) Game.Inst.StopCoroutine(fillCoroutine);
        prevVal = slider.value;
        tgtVal = val;
        // Eases only when the flag for that direction is set and the curve has two or more keys;
        // an equal value counts as downward.
        if ((prevVal < tgtVal ? animateUp : animateDown) && fillCurve.keys.Length > 1)
            Game.Inst.StartCoroutine(fillCoroutine = EdUtils.TimerLoop(EdUtils.Duration(fillCurve), (f) =>
            {
                slider.value = Mathf.Lerp(prevVal, tgtVal, fillCurve.Evaluate(f * EdUtils.Duration(fillCurve)));
            }, () =>
            {
                slider.value = tgtVal;
            }, false));
        else
        {
            slider.value = tgtVal;
        }
    }

    public override void HideField()
    {
        slider.gameObject.SetActive(false);
    }
    public override void ShowField()
    {
        slider.gameObject.SetActive(true);
    }
}

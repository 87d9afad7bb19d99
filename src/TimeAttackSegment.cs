/*
 * Shows a time-attack segment's limit on the LimitLeft text field as minutes and zero-padded
 * seconds when initialized, e.g. 125 becomes 2:05.
 */
using UnityEngine.UI;

public abstract class TimeAttackSegment : LevelSegment
{
	public float timeLimit;
	public float additionalRetryTime;
    public override void Init()
    {
	    float seconds = (int)(timeLimit % 60);
	    var secondStr = seconds < 10 ? "0" + seconds : seconds.ToString();
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, ((int) (timeLimit / 60)) + ":" + secondStr);
    }
}

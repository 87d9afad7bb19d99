using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chest button of one rarity: a held chest is Ready, a tap starts its unlock timer, gems
/// (cost) end the timer early, and a tap on an Open chest opens it.
/// </summary>
public class BoxButton : MonoBehaviour
{
	public Rarity rarity;
	public Animator anim;
	public Text timerText;
	public int cost;

	public BoxButtonState State { get; private set; }

	void Update()
	{
		BoxButtonState state = Gatcha.Inst.GetBoxState(rarity);
		if (state != State && anim)
			anim.Play(state.ToString());
		State = state;
		float secondsLeft = state == BoxButtonState.Timer ? Gatcha.Inst.SecondsLeft(rarity) : 0;
		cost = Mathf.CeilToInt(secondsLeft / 60 / Gatcha.Inst.minutesPerGem);
		if (timerText)
			timerText.text = state == BoxButtonState.Timer ? TimeSpan.FromSeconds(secondsLeft).ToString(@"hh\:mm\:ss") : string.Empty;
	}

	public void Pressed()
	{
		switch (State)
		{
			case BoxButtonState.Ready:
				Gatcha.Inst.StartChestTimer(rarity);
				break;
			case BoxButtonState.Timer:
				if (Store.Inst.Charge(Currency.Gems, cost))
					Gatcha.Inst.RemoveChestTimerMinutes(rarity, Mathf.CeilToInt(Gatcha.Inst.SecondsLeft(rarity) / 60));
				break;
			case BoxButtonState.Open:
				Gatcha.Inst.captureSource = UpsightJalrovex.OrigamiCaptureSource.BoxTimerElapse;
				Gatcha.Inst.Capture(rarity);
				break;
		}
	}
}

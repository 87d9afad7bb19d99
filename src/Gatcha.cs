using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Origami boxes. Chests are held per rarity, each rarity with one unlock timer, both saved in
/// PlayerPrefs. Opening a box rolls one of its BoxRewardDefinitions reward sets and captures an
/// origami ally of each rarity in the set; an ally already captured counts as a duplicate.
/// </summary>
public class Gatcha : MonoSingleton<Gatcha>
{
	/// <summary>
	/// One button per rarity.
	/// </summary>
	public BoxButton[] boxButtons;
	public float minutesPerGem = 10;
	public float captureShowTime = 2;

	public bool isCapturing;
	public UpsightJalrovex.OrigamiCaptureSource captureSource;

	List<RewardBoxDefinition> boxDefinitions;

	void Start()
	{
		foreach (Rarity rarity in Enum.GetValues(typeof(Rarity)))
			SetNumChests(rarity, GetNumChests(rarity));
	}

	public int GetNumChests(Rarity rarity)
	{
		return PlayerPrefs.GetInt("Gatcha.Chests_" + rarity, 0);
	}

	void SetNumChests(Rarity rarity, int num)
	{
		PlayerPrefs.SetInt("Gatcha.Chests_" + rarity, num);
		// The four chest counters follow each other in Rarity order.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NumCommonChests + (int)rarity, num.ToString());
	}

	/// <summary>
	/// MinValue while the timer has not been started.
	/// </summary>
	DateTime GetTimerEnd(Rarity rarity)
	{
		return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("Gatcha.TimerEnd_" + rarity, "0")));
	}

	void SetTimerEnd(Rarity rarity, DateTime end)
	{
		PlayerPrefs.SetString("Gatcha.TimerEnd_" + rarity, end.ToBinary().ToString());
	}

	public float SecondsLeft(Rarity rarity)
	{
		return Mathf.Max(0, (float)(GetTimerEnd(rarity) - DateTime.Now).TotalSeconds);
	}

	public BoxButtonState GetBoxState(Rarity rarity)
	{
		if (SaveData.StoryLevel < NUF.Inst.origamiStoryLevel || GetNumChests(rarity) == 0)
			return BoxButtonState.Locked;
		if (GetTimerEnd(rarity) == DateTime.MinValue)
			return BoxButtonState.Ready;
		return SecondsLeft(rarity) > 0 ? BoxButtonState.Timer : BoxButtonState.Open;
	}

	public void AddChest(Rarity rarity)
	{
		SetNumChests(rarity, GetNumChests(rarity) + 1);
	}

	public void StartChestTimer(Rarity rarity)
	{
		boxDefinitions = boxDefinitions ?? RemoteOTA.Inst.GetBoxRewards();
		SetTimerEnd(rarity, DateTime.Now.AddSeconds(boxDefinitions[(int)rarity].unlockTime));
		UpsightJalrovex.GachaTimerStarted((int)rarity);
	}

	public void RemoveChestTimerMinutes(Rarity rarity, int minutes)
	{
		if (GetTimerEnd(rarity) != DateTime.MinValue)
			SetTimerEnd(rarity, GetTimerEnd(rarity).AddMinutes(-minutes));
	}

	/// <summary>
	/// Opens a held chest of this rarity, or a box of that kind when none is held.
	/// </summary>
	public void Capture(Rarity rarity)
	{
		if (GetNumChests(rarity) > 0)
		{
			SetNumChests(rarity, GetNumChests(rarity) - 1);
			SetTimerEnd(rarity, DateTime.MinValue);
		}
		OpenBox((int)rarity);
	}

	public void Capture(string origamiCode)
	{
		CaptureAlly(origamiCode);
		StartCoroutine(ShowCaptures(new List<string> { origamiCode }, false));
	}

	/// <summary>
	/// A box from the store or a reward opens at once, its captures reported with the source given:
	/// index 0..3 runs from the simple to the legendary box, the order of Rarity and of
	/// BoxRewardDefinitions.
	/// </summary>
	public void CaptureFromStore(UpsightJalrovex.OrigamiCaptureSource source, int index)
	{
		captureSource = source;
		OpenBox(index);
	}

	public void CaptureFromStorePlaceholder(int index)
	{
		CaptureFromStore(captureSource, index);
	}

	void OpenBox(int index)
	{
		boxDefinitions = boxDefinitions ?? RemoteOTA.Inst.GetBoxRewards();
		var sets = boxDefinitions[index].boxes;
		float total = 0;
		foreach (var set in sets)
			total += set.frequency;
		float roll = UnityEngine.Random.Range(0f, total);
		RewardBox box = sets[sets.Count - 1];
		foreach (var set in sets)
		{
			if (roll < set.frequency)
			{
				box = set;
				break;
			}
			roll -= set.frequency;
		}

		var codes = new List<string>();
		foreach (int rarity in box.rewards)
		{
			string code = RandomAlly((Rarity)rarity);
			CaptureAlly(code);
			UpsightJalrovex.OrigamiCaptured(code, captureSource);
			codes.Add(code);
		}
		StartCoroutine(ShowCaptures(codes, true));
	}

	/// <summary>
	/// When no ally of a rarity can be unlocked yet, the next lower rarity is used.
	/// </summary>
	string RandomAlly(Rarity rarity)
	{
		var pool = new List<string>();
		foreach (var ally in CharacterManager.AllyLookup.Values)
		{
			if (ally.rarity == (int)rarity && ally.name != "Jalrovex" && SaveData.IsAllyAvailableForUnlock(ally.code))
				pool.Add(ally.code);
		}
		if (pool.Count == 0 && rarity > Rarity.Common)
			return RandomAlly(rarity - 1);
		return pool[UnityEngine.Random.Range(0, pool.Count)];
	}

	void CaptureAlly(string code)
	{
		if (SaveData.IsCaptured(code))
		{
			SaveData.AddPendingOrigamiDuplicate(code);
			SaveData.ApplyPendingCharacterDuplicates();
			NUF.Inst.CheckXpUpTut();
			if (CharacterManager.AllyLookup[code].IsReadyForEvo && SaveData.GetPendingCharacterDuplicates(code) == 0) UpsightJalrovex.OrigamiEvolutionReady(code);
			if (CharacterManager.AllyLookup[code].IsReadyForEvo)
				NUF.Inst.CheckLevelUpTut();
		}
		else
		{
			SaveData.SetCaptured(code);
		}
	}

	/// <summary>
	/// A box shows its opening first, then each captured ally in turn; the results stay up until
	/// the player closes them.
	/// </summary>
	IEnumerator ShowCaptures(List<string> codes, bool box)
	{
		isCapturing = true;
		if (box)
		{
			PanelManager.Inst.Transition(PanelID.PopupOpenGachabox, "On");
			yield return new WaitForSeconds(captureShowTime);
			PanelManager.Inst.Transition(PanelID.PopupOpenGachabox, "Off");
		}
		PanelManager.Inst.Transition(PanelID.CaptureResults, "On");
		foreach (var code in codes)
		{
			AllyVariant ally = CharacterManager.AllyLookup[code];
			CharacterField.CurrentAlly = ally;
			UiHookup<CharacterField.DataField, Character, GameObject>.UpdateUiElement(CharacterField.DataField.CapturedAllyWin, ally.CurrentLevel.LoadPrefab());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CapturedAlly_Name, ally.name);
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CapturedAlly_Rarity, ((Rarity)ally.rarity).ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CapturedAlly_LevelProgress, ally.IsFullyEvolved ? "Level Maxed" : SaveData.GetAllyLevelProgress(code) + "/" + ally.CurrentLevel.dupesForLevel);
			yield return new WaitForSeconds(captureShowTime);
		}
		isCapturing = false;
		NUF.Inst.OrigamiUnlocked = true;
	}
}

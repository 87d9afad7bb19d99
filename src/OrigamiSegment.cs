/*
 * Runs an origami segment in which matches fill a quota per fold, and each filled quota advances
 * the paper by one fold. The quotas are read from the first entry of matchesNeededForRarity. Init
 * sums those quotas, resets the counters and shows or spawns the origami animator. After that,
 * MatchMade counts matches, advances currentFold and starts AnimateFold to play the fold
 * animations that are still behind. RegisterMatch keeps a second counter that pauses matching for
 * noMatchDelay whenever a quota is used up. Once currentFold equals the number of quotas, the
 * segment counts as won and the board's level-end bonus starts.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OrigamiSegment : TurnAttackSegment {
	public GameObject block;
	public GameObject chunk;
	public GameObject origamiPrefab;
	public Sprite origamiSprite;
	public Animator OrigamiAnim { get; set; }
	public Sprite mapNodeDisabledSprite;

	private Transform origamiInstanceT;
	private int currentMatches;
	private int currentFold = 0;
	public RarityMatchesNeeded[] matchesNeededForRarity;

	public float CaptureChance { get; set; }
	public int TotalMatches { get; private set; }
	public int UsedMatches { get; set; }
	public string rewardAllyCode;
	public string[] additionalAllyUnlockCodes;
	public bool IsWon {
		get {
			// True only once every quota is filled; for quotas {3, 5} that happens after the
			// second fold, when currentFold reaches 2.
			return (currentFold == matchesNeededForRarity[0].matchesNeeded.Length) ? true : false;
		}
	}
	public bool ReadyForMatch { get; private set; }


	public static Color origamiColour;
	public Color paperColour;

	private float matchSoundLastPlayTime;

	public override void Init() {
		// Static copy of paperColour, shared by all instances and set before base.Init runs.
		origamiColour = paperColour;
		base.Init();
		// Zeroes every progress counter so that a repeated Init starts again from the first fold.
		UsedMatches = currentMatches = currentFold = successfulMatches = 0;
		PlayMusic();

		TotalMatches = 0;
		foldsAnimated = 0;
		// TotalMatches is the sum of all fold quotas; for example, {3, 5} gives 8.
		foreach(int matchesNeeded in matchesNeededForRarity[0].matchesNeeded)
		{
			TotalMatches += matchesNeeded;
		}
		ReadyForMatch = true;

		// An animator that already exists is replayed from the start of its In state; only when
		// none exists is the prefab spawned under the UI holder and its Animator cached.
		if(OrigamiAnim != null)
		{
			OrigamiAnim.Play("In", 0, 0f);
		}
		else
		{
			origamiInstanceT = Pooling.Instantiate(origamiPrefab, MonoSingleton<UI>.Inst.origamiHolder);
			OrigamiAnim = origamiInstanceT.GetComponent<Animator>();
		}

		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FoldsLeft, Mathf.Max(((OrigamiSegment)MonoSingleton<Levels>.Inst.CurrentSegment).matchesNeededForRarity[0].matchesNeeded.Length - currentFold, 0).ToString());

		// Shows progress as done/needed for the current fold, for example 0/3 at the start.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, currentMatches + "/" + matchesNeededForRarity[0].matchesNeeded[currentFold]);

		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "Bump");
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.FoldsCounter, "Bump");

		SpawnEnvironment();
	}

	float noMatchDelay = 1.75f;
	/// <summary>
	/// Counts matches separately from MatchMade; when UsedMatches reaches the current quota it
	/// resets, stops counting, and re-enables matching after noMatchDelay.
	/// </summary>
	public void RegisterMatch()
	{
		// Nothing is counted after the last fold.
		if(currentFold >= matchesNeededForRarity[0].matchesNeeded.Length)
		{
			return;
		}
		UsedMatches++;
		// UsedMatches returns to 0 each time it equals the current fold's quota, and matching
		// stays off until the delayed callback runs noMatchDelay (1.75 s) later.
		if (UsedMatches == matchesNeededForRarity[0].matchesNeeded[currentFold])
		{
			UsedMatches = 0; 
			ReadyForMatch = false;
			Game.Inst.StartCoroutine(CustomUtils.EdUtils.Delay(noMatchDelay, delegate {
				MonoSingleton<UI>.Inst.origamiBlockCounterAnim.SetTrigger("Bump");
				// The fold may have reached the end during the delay, so the index is checked
				// before the next quota is read.
				if(currentFold < matchesNeededForRarity[0].matchesNeeded.Length)
				{
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, currentMatches + "/" + matchesNeededForRarity[0].matchesNeeded[currentFold]);
				}

				ReadyForMatch = true;
			}));
		}
	}

	public void MatchMade()
	{
		if(currentFold >= matchesNeededForRarity[0].matchesNeeded.Length)
		{
			return;
		}


		// If more than exploreSoundResetTime seconds have passed since the last match sound, the
		// audio item's _lastChosen is set to -1 before it plays.
		if ((MonoSingleton<AudioParameters>.Inst.exploreSoundResetTime < (Time.time - matchSoundLastPlayTime)))
		{
			AudioController.GetAudioItem("Explore_Whisp")._lastChosen = -1;
		}

		AudioController.Play("Explore_Whisp");

		matchSoundLastPlayTime = Time.time;

		currentMatches++;
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, currentMatches + "/" + matchesNeededForRarity[0].matchesNeeded[currentFold]);

		// Filling the quota resets the count and advances the fold; with a quota of 3, the third
		// match moves currentFold from 0 to 1 and the display shows 0/5 for the next quota.
		if (currentMatches >= matchesNeededForRarity[0].matchesNeeded[currentFold])
		{
			currentMatches = 0;
			currentFold++;
			// Only one fold animation coroutine runs at a time; one that is already running picks
			// up the new fold through its while loop.
			if (foldCoroutine == null)
			{
				Game.Inst.StartCoroutine(foldCoroutine = AnimateFold());
			}
			
			AudioController.Play("Explore_Pass");
			AudioController.Play("Origami_Move");
			AudioController.GetAudioItem("Explore_Whisp")._lastChosen = -1;

			if(currentFold < matchesNeededForRarity[0].matchesNeeded.Length)
			{
				UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, currentMatches + "/" + matchesNeededForRarity[0].matchesNeeded[currentFold]);
			}
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FoldsLeft, Mathf.Max(((OrigamiSegment)MonoSingleton<Levels>.Inst.CurrentSegment).matchesNeededForRarity[0].matchesNeeded.Length - currentFold, 0).ToString());
			UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TargetBlockA, "Bump");
		}
		else
		{
			MonoSingleton<UI>.Inst.origamiBlockCounterAnim.SetTrigger("Bump");
		}

		// The last fold starts the level-end bonus, once, guarded by BonusesSpawned.
		if (currentFold == matchesNeededForRarity[0].matchesNeeded.Length)
		{
			if(!MonoSingleton<Board>.Inst.BonusesSpawned)
				MonoSingleton<Board>.Inst.LevelEndBonus();
		}
	}

	/// <summary>
	/// Number of folds whose Next trigger has fired; it lags behind currentFold while AnimateFold
	/// runs.
	/// </summary>
	private int foldsAnimated;

	IEnumerator foldCoroutine;
	/// <summary>
	/// Fires Next once for each fold not yet animated, waiting noMatchDelay / 2 (0.875 s) between
	/// folds, then clears foldCoroutine so MatchMade can start it again.
	/// </summary>
	IEnumerator AnimateFold() {
		while (foldsAnimated < currentFold)
		{
			foldsAnimated++;
			OrigamiAnim.SetTrigger("Next");
			yield return new WaitForSeconds(noMatchDelay / 2);
		}
		foldCoroutine = null;
		yield break;
	}

	public override void PlayMusic() {
		AudioController.Play("Music_HighScore");
	}
}

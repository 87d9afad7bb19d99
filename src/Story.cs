/*
 * Plays a level's pre-round story scene and then starts the round. Continue handles every click:
 * it rate-limits clicks, stops for tutorials or a wrong ally count, and on the first click checks
 * that the level is paid for, hides the map panels and brings in the story panel and backdrop.
 * Each later click runs PlayNextElement, which animates each character movement of the current
 * node through MoveCharacter and shows dialogue through CheckSpeaking, which advances
 * elementProgress. Once elementProgress reaches the node count, characters and background animate
 * out and FinishStory starts the round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CustomUtils;

public class Story : MonoSingleton<Story>
{
  public static bool CheckAbilityPromptAfterTurn { get; set; }

	public float firstPlayStoryDelay;

	public float minClickInterval;

	public Animator bgAnim;

	public Animator leftCharAnim, centerCharAnim, rightCharAnim;

	public Transform leftCharT, centerCharT, rightCharT;

	public Animator leftSpeechAnim, centerSpeechAnim, rightSpeechAnim;

	public Text leftSpeechText, centerSpeechText, rightSpeechText;

	public float storyDelayInterval;

	public int abilityPromptAtStoryLevel;

	public GameObject abilityTriggerPrompt;

	/// <summary>
	/// Indexed by the current map node's level number, so it needs an entry for every level number
	/// that reaches Continue; a null entry means that level has no story.
	/// </summary>
	public List<StoryElement> storyElements;

	public GameObject abilityPointer;

	public MenuTutorialPanel selectAlliesPopup;

	public Transform backdropHolder;

	public BackdropEnvironment[] backdrops;

	public static Transform BackdropInstance { get; set; }

	[Header("Debug Variables", order = 0)]
	public bool debugSkipStory;

	public int debugOverrideStoryLevel;

	/// <summary>
	/// Index of the next story node to show. Zero means the story has not started, which makes
	/// Continue run its setup branch; it is reset to zero when the story closes.
	/// </summary>
	int elementProgress;

	GameObject leftChar, centerChar, rightChar;

	/// <summary>
	/// curSpeechSide is the side of the latest speaker in the node being played. It is copied into
	/// lastSpeechSide only after the whole node has played, so CheckSpeaking compares against the
	/// previous node's speaker.
	/// </summary>
	StoryStageSide curSpeechSide, lastSpeechSide;

	string lastSpeechChar = "";

	/// <summary>
	/// Cleared on each accepted click and set again after minClickInterval, so rapid taps are
	/// dropped.
	/// </summary>
	bool clickable;

	/// <summary>
	/// Makes the delayed story panel and backdrop setup run once per story; it is reset when the
	/// story closes.
	/// </summary>
	bool bgShown = false;

	public void Start()
	{
		elementProgress = 0;
		clickable = true;
	}

	public static bool StoryActive { get; set; }

	public void Continue()
	{
		if (!clickable) return;
		if (NUF.Inst.AllyAssignTutOn) return;

		// Combat segments need exactly numAllies selected; otherwise the ally popup is shown and
		// clickable stays true so the player can retry.
		if (Levels.Inst.CurrentSegment.type == LevelSegment.Type.Combat && SaveData.GetNumSelectedAllies() != ((CombatSegment)Levels.Inst.CurrentSegment).numAllies)
		{
			NUF.Inst.ShowMenuTutorial(selectAlliesPopup, null);
			return;
		}

		clickable = false;
		StartCoroutine(EdUtils.Delay(minClickInterval, () => { clickable = true; }));
		StoryActive = true;

		// Runs on the first click of a story, or on every click when the level has no story
		// element, in which case FinishStory follows below.
		if (storyElements[Game.CurrentMapNode.LevelNumber] == null || elementProgress == 0)
		{
			// Entry needs paper or a level already paid for through OrigamiBegin; otherwise the
			// refill-energy panel opens and the click ends here.
			if (SaveData.Paper > 0 || Game.LevelPaidFor)
			{
				Map.Inst.HideAllUi(false);
				PanelManager.Inst.Transition(PanelID.LevelSelect, "Off");
        PanelManager.Inst.Transition(PanelID.Map, "Off");
        PanelManager.Inst.Transition(PanelID.MapUI, "Off");
				UI.Inst.masterBg.SetActive(false);

				// Two storyDelayInterval waits: the map panels fade out first, then the story
				// panel comes in, then the background.
				StartCoroutine(EdUtils.Delay(storyDelayInterval, () =>
				{
					if (!bgShown)
					{
            PanelManager.Inst.Transition(PanelID.Story);
						StartCoroutine(EdUtils.Delay(storyDelayInterval, ShowBg));
						bgShown = true;
					}
				}));
			}
			else
			{
        PanelManager.Inst.Transition(PanelID.RefillEnergy, "On");
				UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_GemsForEnergyRefill, Store.Inst.EnergyRefillCost.cost.ToString());

				UI.Inst.ReopenNavPanel = true;
				// When no previous panel was recorded, navigation falls back to the map.
				if (UI.Inst.PrevNavPanel == string.Empty) UI.Inst.PrevNavPanel = "Map";

				NUF.Inst.CheckOutOfPaperTut();

				return;
			}
		}

		if (Map.Inst.MapInstance) Pooling.Destroy(Map.Inst.MapInstance.gameObject);

		// End Story //
		if (Game.CurrentMapNode.LevelNumber < SaveData.StoryLevel || storyElements[Game.CurrentMapNode.LevelNumber] == null || debugSkipStory ||
			storyElements[Game.CurrentMapNode.LevelNumber].storyNodes.Length == 0)
		{
			FinishStory();
			return;
		}

		else if (storyElements[Game.CurrentMapNode.LevelNumber].storyNodes.Length == elementProgress)
		{
			// Each Out trigger is reset on the next frame so a trigger that is not consumed does
			// not stay pending on the animator.
			leftCharAnim.SetTrigger(StoryCharacterAnimation.Out.ToString());
			StartCoroutine(EdUtils.NextFrame(() => { leftCharAnim.ResetTrigger(StoryCharacterAnimation.Out.ToString()); }));

			centerCharAnim.SetTrigger(StoryCharacterAnimation.Out.ToString());
			StartCoroutine(EdUtils.NextFrame(() => { centerCharAnim.ResetTrigger(StoryCharacterAnimation.Out.ToString()); }));

			rightCharAnim.SetTrigger(StoryCharacterAnimation.Out.ToString());
			StartCoroutine(EdUtils.NextFrame(() => { rightCharAnim.ResetTrigger(StoryCharacterAnimation.Out.ToString()); }));

			bgAnim.Play("Out");

			// The story panel is switched off only after the out animations have had
			// storyDelayInterval to play.
			StartCoroutine(EdUtils.Delay(storyDelayInterval, () =>
			{
        PanelManager.Inst.Transition(PanelID.Story, "Off");
			}));

			// Reset so the next level starts its story from the first node, with its own backdrop.
			elementProgress = 0;
			bgShown = false;
			FinishStory();
		}

		// Play Element //
		else StartCoroutine(PlayNextElement());
	}

	/// <summary>
	/// The segment's Backdrop value picks the entry in backdrops, so the array order must match the
	/// enum. The prefab is fetched by name and parented under backdropHolder, which takes the
	/// entry's offset and scale. The instance's size delta and position are zeroed so that the
	/// holder alone places it.
	/// </summary>
	void ShowBg()
	{
		bgAnim.Play("In");
		BackdropEnvironment env = backdrops[(int)Levels.Inst.CurrentSegment.storyBackdrop];
		BackdropInstance = Pooling.Instantiate(RemoteOTA.GetEnvironment(env.prefabName), backdropHolder);
		backdropHolder.localPosition = env.offset;
		backdropHolder.localScale = env.scale.Vec3();
		BackdropInstance.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		BackdropInstance.localPosition = Vector3.zero;
		Animator backdropAnimator = BackdropInstance.GetComponent<Animator>();
		if (backdropAnimator)
			backdropAnimator.Play("Idle", 0, 0);
	}

	/// <summary>
	/// Values cast to int index the backdrops array, so inserting a value shifts every later
	/// mapping.
	/// </summary>
	public enum Backdrop
	{
		Village, Snow, Jungle, Ocean, EnvForest, CaveDay, CaveNight, GreenHills, GreenPlains, GreenPlainsNight,
		MountainPass, MountainTop, Shore, ShoreNight, Shrine, MarketNight, OceanNight, ForestNight, CaveNoSnow, DesertDay,
		DesertNight, Tomb, Tunnel, EclipseLowlands, EclipseForestClearing, EclipseCraggyCliffs, EclipseTemple, SwampPond,
		SwampMarshland, SwampTemple, SwampDense, FloodedCave
	}

	[Serializable]
	public struct BackdropEnvironment
	{
		public string prefabName;
		public Vector3 offset;
		public float scale;
	}

	/// <summary>
	/// Pays the coin cost of a level's first play. A successful charge marks the level paid so
	/// Continue's entry check passes; a failed charge or a repeat play does nothing.
	/// </summary>
	public void OrigamiBegin()
	{
		if (Levels.Inst.CurrentLevel.IsFirstPlay)
		{
			if (Store.Inst.Charge(Currency.Coins, Levels.Inst.CurrentLevel.origamiPlayCost))
			{
				Game.LevelPaidFor = true;
				Continue();
			}
		}
	}

	/// <summary>
	/// Movements of the current node run one after another: each waits for its MoveCharacter
	/// coroutine before CheckSpeaking handles its speech bubble.
	/// </summary>
	IEnumerator PlayNextElement()
	{
		foreach (StoryCharacterMovement scm in storyElements[Game.CurrentMapNode.LevelNumber].storyNodes[elementProgress].characterMovements)
		{
			switch (scm.stageSide)
			{
				case StoryStageSide.Left:
					yield return StartCoroutine(MoveCharacter(scm, leftCharAnim, leftCharT));
					CheckSpeaking(scm, leftSpeechAnim, leftSpeechText);
					break;

				case StoryStageSide.Center:
					yield return StartCoroutine(MoveCharacter(scm, centerCharAnim, centerCharT));
					CheckSpeaking(scm, centerSpeechAnim, centerSpeechText);
					break;

				case StoryStageSide.Right:
					yield return StartCoroutine(MoveCharacter(scm, rightCharAnim, rightCharT));
					CheckSpeaking(scm, rightSpeechAnim, rightSpeechText);
					break;
			}
		}
		lastSpeechSide = curSpeechSide;
	}

	/// <summary>
	/// Does nothing for StoryCharacterAnimation.None. Otherwise it keeps the side's current
	/// character if its name matches the prefab, or replaces it with a new pooled instance under
	/// holder. An Out animation also sends that side's speech bubble out.
	/// </summary>
	IEnumerator MoveCharacter(StoryCharacterMovement scm, Animator anim, Transform holder)
	{
		if (scm.animation != StoryCharacterAnimation.None)
		{

			GameObject characterPrefab = RemoteOTA.GetStoryCharacter(scm.characterPrefabName);
			switch (scm.stageSide)
			{
				case StoryStageSide.Right:
					if (scm.animation == StoryCharacterAnimation.Out) { rightSpeechAnim.SetTrigger("Out"); }
					if (rightChar && rightChar.name == characterPrefab.name) break;

					if (rightChar) Pooling.Destroy(rightChar);
					rightChar = Pooling.Instantiate(characterPrefab, holder).gameObject;
					break;

				case StoryStageSide.Center:
					if (scm.animation == StoryCharacterAnimation.Out) { centerSpeechAnim.SetTrigger("Out"); }
					if (centerChar && centerChar.name == characterPrefab.name) break;

					if (centerChar) Pooling.Destroy(centerChar);
					centerChar = Pooling.Instantiate(characterPrefab, holder).gameObject;
					break;

				case StoryStageSide.Left:
					if (scm.animation == StoryCharacterAnimation.Out) { leftSpeechAnim.SetTrigger("Out"); }
					if (leftChar && leftChar.name == characterPrefab.name) break;

					if (leftChar) Pooling.Destroy(leftChar);
					leftChar = Pooling.Instantiate(characterPrefab, holder).gameObject;
					break;
			}

			// Waits until the animator is active, plus one frame, before setting the trigger named
			// after the enum value. The last frame and the 0.33 s wait give the animation time
			// before the next movement starts.
			while (!anim.isActiveAndEnabled) { yield return null; }
			yield return null;
			anim.SetTrigger(scm.animation.ToString());
			yield return null;
			yield return new WaitForSeconds(0.33f);
		}
	}

	/// <summary>
	/// Only speaking movements advance elementProgress, once each. A new bubble pops in after
	/// storyDelayInterval at the first node, or when the speaker's side or character differs from
	/// the last speaker. The same speaker continuing gets an immediate Shake or Bump with the new
	/// text. A non-speaking movement on the previous node's speaker side closes that bubble.
	/// </summary>
	void CheckSpeaking(StoryCharacterMovement scm, Animator anim, Text text)
	{
		if (scm.speaking)
		{
			// Clears a pending Out from an earlier movement so it cannot hide the bubble about to
			// be shown.
			anim.ResetTrigger("Out");
			if (elementProgress == 0 || lastSpeechSide != scm.stageSide || lastSpeechChar != scm.characterPrefabName)
			{
				StartCoroutine(EdUtils.Delay(storyDelayInterval, () =>
				{
					anim.SetTrigger("In");
					if (scm.shakeSpeechBubble) { anim.SetTrigger("Shake"); }
					// The text lookup and the increment both run inside the delayed callback, so
					// elementProgress still indexes the current node until the callback fires.
					text.text = Localisation.Inst.GetLocalisedString(storyElements[Game.CurrentMapNode.LevelNumber].storyNodes[elementProgress].dialogueText, "STORY");
					elementProgress++;
				}));
			}
			else
			{
				anim.SetTrigger(scm.shakeSpeechBubble ? "Shake" : "Bump");
				text.text = Localisation.Inst.GetLocalisedString(storyElements[Game.CurrentMapNode.LevelNumber].storyNodes[elementProgress].dialogueText, "STORY");
				elementProgress++;
			}

			curSpeechSide = scm.stageSide;
			lastSpeechChar = scm.characterPrefabName;
		}
		else if (scm.stageSide == lastSpeechSide) anim.SetTrigger("Out");
	}

	/// <summary>
	/// Resets tutorial flags and level selection, starts the round, clears the fail count and stops
	/// both map music tracks.
	/// </summary>
	public void FinishStory()
	{
		NUF.Inst.ResetFlags();
		Levels.LevelSelected = false;
		Game.Inst.StartRoundWithTransition();
		PromoLadder.LevelFails = 0;
		AudioController.Stop("Music_Map");
		AudioController.Stop("Music_Map_2");
	}

	public void NufEnergy() => Continue();

	/// <summary>
	/// Gathers every dialogue key from all story elements, skipping null elements and null node
	/// arrays, and adds the ally popup text. Duplicates are kept.
	/// </summary>
	public List<string> GetLocStrings()
	{
		List<string> l = new List<string>();

		foreach (StoryElement se in storyElements)
		{
			if (se != null && se.storyNodes != null)
			{
				foreach (StoryNode sn in se.storyNodes)
				{
					l.Add(sn.dialogueText);
				}
			}
		}

		l.Add(selectAlliesPopup.customText);

		return l;
	}
}

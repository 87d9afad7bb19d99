/*
 * Holds the scene's interface references and tuning values, and opens and closes screens by
 * sending "On" and "Off" to PanelManager.Transition for a PanelID. Text reaches the screens
 * through UiHookup keyed by TextField.DataField, which keeps each last value for fields that
 * appear later. Delayed steps run as EdUtils.Delay coroutines on this object. The yes/no popup
 * holds its two callbacks in fields from TriggerYesNoPopup until a button answers, so a second
 * question asked before then replaces the first one's callbacks.
 */
using System;
using System.Collections.Generic;
using CustomUtils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's interface objects and timings, and the screens and popups shown over the game.
/// </summary>
public class UI : MonoSingleton<UI>
{
	public Camera cam;
	public Transform hudHolder;
	public Transform effectsHolder;
	public Transform environmentHolder;
	public GameObject masterBg;

	[Header("Board")]
	public Transform blockHolder;
	public Transform blockerHolder;
	public Transform blockedHolder;
	public Transform chainHolder;
	public Transform blockScoreHolder;
	public GameObject blockScorePrefab;
	public float blockScoreTime;
	public GameObject scoreHolder;
	public GameObject fillerTargetScore;
	public GameObject bombText;
	public GameObject cascadeText;
	/// <summary>
	/// Paired by index with comboPopups. CheckComboPopup shows the popup of the highest index whose
	/// threshold the score reaches, which is the largest threshold reached when these ascend.
	/// </summary>
	public int[] comboScores;
	public GameObject[] comboPopups;
	public Animator[] limitLeftAnims;
	public Animator borderAnim;
	public Animator tapScreenAnim;
	public Animator swordBonusAnim;
	public GameObject tapPromptBomb;
	public GameObject tapPromptArmour;
	public Sprite[] currencyIcons;

	[Header("Modes")]
	public GameObject crowdElementIcon;
	public Transform origamiHolder;
	public Transform origamiElementIcon;
	public GameObject origamiChunk;
	public Animator origamiBlockCounterAnim;
	public Transform explorationMatchNeededDisplay;
	public GameObject explSisterPopup;
	public float characterPosX;
	public float characterRunPosX;
	public float skidDist;
	public float fogLeftDist;
	public float fogCatchupDist;
	public float fogCatchupTime;
	public AnimationCurve fogCatchupCurve;
	public float sisterCaptureAnimStartDist;
	public float sisterCaptureAnimEndDist;

	[Header("Combat")]
	public AbilityBar playerAbilityBar;
	public AbilityBar enemyAbilityBar;
	public AbilityBar explorationAbilityBar;
	public Image[] playerAbilityGlows;
	public Image[] enemyAbilityGlows;
	public ParticleSystem[] playerAbilityPfx;
	public ParticleSystem[] enemyAbilityPfx;
	public Animator[] playerHealthPips;
	public Animator[] enemyHealthPips;
	public Animator playerStatusAnim;
	public Animator enemyStatusAnim;
	public Animator fullscreenAnim;
	public Animator fullscreenSphincterAnim;
	public GameObject fullscreenAbilityObject;
	public GameObject hitDamagePrefab;
	public Animator hitPopupAnim;
	public Transform playerDamageHolder;
	public Transform enemyDamageHolder;
	public GameObject enemyIconPrefab;

	[Header("End of round")]
	public float EorDelay;
	public GameObject goodOnYa;
	public string highScoreVictoryText;
	public string combatVictoryText;
	public string directedMatchVictoryText;
	public Transform eorRewardHolder;

	[Header("Map and menus")]
	public float transitionTime;
	public float minButtonPressInterval;
	public float starDelay;
	public float mapBumpDelay;
	public float mapStarDelay;
	public float mapStarInterval;
	public float map3StarDelay;
	public float mapNextNodeDelay;
	public int mapPointerNodes;
	public GameObject pointerPrefab;
	public int ratingPopupStoryLevel;
	public int fppPopupStoryLevel;
	public ScrollSnap allyScrollSnap;
	public GameObject[] charSelectAttackPips;
	public GameObject[] charSelectHealthPips;
	public GameObject charSelectAttackNumeric;
	public GameObject charSelectHealthNumeric;

	public static bool PopupActive { get; set; }
	public List<Button> BackButtonStack { get; set; } = new List<Button>();
	public string PrevNavPanel { get; set; } = string.Empty;
	public bool NavButtonPressed { get; set; }
	public bool ReopenNavPanel { get; set; }
	public bool OtherCharacterSelect { get; set; }

	/// <summary>
	/// Set by TriggerYesNoPopup and cleared by CloseYesNoPopup before the chosen one runs.
	/// </summary>
	Action onYes, onNo;

	public static void UpdateUiElement(AnimationField.DataField field, string trigger)
	{
		// Uses the hookup for Animator elements with string values; the trigger name is the value
		// pushed to every field under that key.
		UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(field, trigger);
	}

	/// <summary>
	/// The transition screen covers the view, onMidpoint runs while it is covered, and onComplete
	/// runs once it has cleared again.
	/// </summary>
	public void TransitionScreen(Action onMidpoint, Action onComplete = null)
	{
		PanelManager.Inst.Transition(PanelID.Transition, "On");
		// Each half waits transitionTime, so onComplete runs about twice that after the call.
		// onMidpoint is invoked without a null check, while onComplete may be null.
		StartCoroutine(EdUtils.Delay(transitionTime, () =>
		{
			onMidpoint();
			PanelManager.Inst.Transition(PanelID.Transition, "Off");
			StartCoroutine(EdUtils.Delay(transitionTime, () => { if (onComplete != null) onComplete(); }));
		}));
	}

	/// <summary>
	/// Asks a question on the yes/no popup; its buttons call PopupYes and PopupNo.
	/// </summary>
	public void TriggerYesNoPopup(string text, Action onYes, Action onNo = null, bool localise = false)
	{
		this.onYes = onYes;
		this.onNo = onNo;
		// With localise the text is looked up in the "Popup" set of Localisation; otherwise it is
		// shown as passed.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PopupYesNoText, localise ? Localisation.Inst.GetLocalisedString(text, "Popup") : text);
		PanelManager.Inst.Transition(PanelID.PopupYesNo, "On");
	}

	public void PopupYes()
	{
		CloseYesNoPopup(onYes);
	}

	public void PopupNo()
	{
		CloseYesNoPopup(onNo);
	}

	void CloseYesNoPopup(Action answer)
	{
		PanelManager.Inst.Transition(PanelID.PopupYesNo, "Off");
		// Clearing first means an answer that asks a new question keeps the new callbacks instead
		// of having them wiped afterwards.
		onYes = onNo = null;
		if (answer != null) answer();
	}

	/// <summary>
	/// The level select screen for Game.CurrentMapNode.
	/// </summary>
	public void PrePlayScreen()
	{
		Level level = Levels.Inst.CurrentLevel;
		LevelSegment segment = Levels.Inst.CurrentSegment;
		Map.Inst.PreGameOn = true;
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LevelName, level.name);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.HighScore, SaveData.GetHiScore(level.number).ToString());
		// starScores needs at least three entries; index 2 is the one shown as the three-star
		// score.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.ScoreFor3Stars, level.starScores[2].ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.OrigamiPlayCost, level.origamiPlayCost.ToString());
		// Only the field matching the segment's type is refreshed; the other keeps whatever value
		// UiHookup last stored for it.
		if (segment is TurnAttackSegment)
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Level_TotalMoves, ((TurnAttackSegment)segment).matchLimit.ToString());
		if (segment is TimeAttackSegment)
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Level_TotalTime, Game.TimeString(((TimeAttackSegment)segment).timeLimit));
		DisplayPregameAlly();
		PanelManager.Inst.Transition(PanelID.LevelSelect, "On");
	}

	public void DisplayPregameAlly()
	{
		CharacterManager.Inst.RefreshAllAllyStats();
	}

	/// <summary>
	/// Shown between two enemies of a combat level, while the next one comes in.
	/// </summary>
	public void InterimScreen()
	{
		PanelManager.Inst.Transition(PanelID.LevelMid, "On");
		// The mid-level panel closes itself after EorDelay; nothing waits on it here.
		StartCoroutine(EdUtils.Delay(EorDelay, () => PanelManager.Inst.Transition(PanelID.LevelMid, "Off")));
	}

	/// <summary>
	/// The highest combo score reached by a move shows its popup.
	/// </summary>
	public void CheckComboPopup(int comboScore)
	{
		// Scanning from the end returns on the first threshold reached. With {10, 20, 40}, a score
		// of 25 fails 40, meets 20 and shows popup 1; a score under 10 shows none.
		for (int i = comboScores.Length - 1; i >= 0; i--)
		{
			if (comboScore >= comboScores[i])
			{
				// Turning it off before on re-enables a popup that is still active from an earlier
				// move.
				comboPopups[i].SetActive(false);
				comboPopups[i].SetActive(true);
				return;
			}
		}
	}

	public void SpawnBlockScore(Tile tile, int points)
	{
		// The score comes from the pool at the tile's world position and goes back to it after
		// blockScoreTime.
		Transform score = Pooling.Instantiate(blockScorePrefab, blockScoreHolder, tile.RT.position);
		Text text = score.GetComponentInChildren<Text>();
		// A prefab without a Text child still appears, only without the number.
		if (text) text.text = points.ToString();
		StartCoroutine(EdUtils.Delay(blockScoreTime, () => Pooling.Destroy(score.gameObject)));
	}

	public void ShowHitPopup()
	{
		hitPopupAnim.SetTrigger("Hit");
	}

	/// <summary>
	/// Asks once for a rating at ratingPopupStoryLevel; true when the popup was shown.
	/// </summary>
	public bool CheckRatingPopup()
	{
		// Equality means the popup is offered only while StoryLevel equals that value; the
		// "RatingPopup" mark recorded next stops it from returning.
		if (SaveData.StoryLevel != ratingPopupStoryLevel || SaveData.HasMenuTutorialShown("RatingPopup")) return false;
		SaveData.MenuTutorialShown("RatingPopup");
		PanelManager.Inst.Transition(PanelID.PopupRateGame, "On");
		return true;
	}

	/// <summary>
	/// Offers the first purchase pack once the player reaches fppPopupStoryLevel, starting its
	/// countdown; true when the popup was shown.
	/// </summary>
	public bool CheckFppPopup()
	{
		// Here reaching or passing fppPopupStoryLevel is enough; the flag is set before the popup
		// opens, so this check offers it once.
		if (SaveData.FppPopupShown || SaveData.StoryLevel < fppPopupStoryLevel) return false;
		SaveData.FppPopupShown = true;
		MonoSingleton<PromoLadder>.Inst.CheckTimerReset(true);
		MonoSingleton<PromoLadder>.Inst.ShowPopup();
		return true;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CustomUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs a level from its start to its end: the player's swaps, turns, the countdown, hints and
/// pause. Also holds the game-wide settings and the state of the round in progress.
/// </summary>
public class Game : MonoSingleton<Game>
{
	public DebugStartMode debugStartMode;
	public MapNode skipToLevel;
	public int currentChapter;
	public int availableMapNodes;
	public bool allowCheating;

	public ElementProperties[] elements;
	public CurrencyProperties[] currencies;
	public Color[] rarityColours;
	public Color[] rarityColoursCharSelect;
	public GameObject stoneBlock;

	public int energyLimit;
	public int minutesToEnergyCharge;

	public AnimationCurve swapTileCurve;
	public float blockMovementTime;
	public BombTier[] bombPattern;
	public float lBlockDelay;
	public float tBlockDelay;
	public float match4PointMultiplier;
	public float match5PointMultiplier;
	public float[] sameElementMatchMultipliers;
	public bool disableFurtherBonusBlocks;
	public float hintDelay;

	public AttackMode attackMode;
	public float healPercentage;
	public float healPercentageCap;
	public float healHardCap;
	public float healRetryPercentage;

	public float popUpTime;
	public float bonusBlockSpawnInterval;
	public float minEorTime;
	/// <summary>Per RewardContainer, the share of the level's coins a watched bonus ad adds.</summary>
	public float[] adRewardBonusGold;

	public static Dictionary<Element, GameObject[]> FreezeEffects { get; set; }
	public static bool SceneReload { get; set; }
	public static bool FirstLaunch { get; set; } = true;
	public static bool PaperDisabled { get; set; }
	public static MapNode CurrentMapNode { get; set; }
	public static int CurrentLevelSegment { get; set; }
	public static GameState State { get; set; }
	public static bool GameStarted { get; set; }
	public static bool SelectionLocked { get; set; }
	public static bool Paused { get; set; }
	public static bool MatchMade { get; set; }
	public static bool UserSelection { get; set; }
	public static bool InitialAttack { get; set; }
	public static bool ReadyForMatchCheck { get; set; }
	public static bool OrbInactive { get; set; }
	public static bool EorScreenOn { get; set; }
	public static bool BuffedRetry { get; set; }
	public static bool LevelPaidFor { get; set; }
	public static bool BonusCoins { get; set; }
	public static int TurnsTilTrap { get; set; }
	public static int PendingExplosions { get; set; }
	public static int BlockCounter { get; set; }
	public static int NotesWonInRound { get; set; }
	public static int Score { get; private set; }
	public static List<Block> AnimatingBlocks { get; set; } = new List<Block>();
	public static List<Block> MovingBlocks { get; set; } = new List<Block>();
	public static IEnumerator HintCoroutine { get; set; }
	public static event Action ResetCameras;
	public static LevelRewardCategory[] LevelRewards { get; set; }
	public static RewardContainer CurrentRewardContainer { get; set; }
	public static Reward prevReward;

	/// <summary>
	/// Nothing is animating, moving or waiting to explode.
	/// </summary>
	public static bool BlocksSettled
	{
		get { return AnimatingBlocks.Count == 0 && MovingBlocks.Count == 0 && PendingExplosions == 0; }
	}

	static int turn;
	/// <summary>
	/// Counts from 1; a move-limited segment shows the moves left whenever it is set.
	/// </summary>
	public static int Turn
	{
		get { return turn; }
		set
		{
			turn = value;
			if (Levels.Inst.CurrentSegment is TurnAttackSegment)
				UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, MonoSingleton<Board>.Inst.TurnsLeft.ToString());
		}
	}

	/// <summary>
	/// Stars earned by the current score against the level's three star scores.
	/// </summary>
	public static int CurrentStars { get { return Levels.Inst.CurrentLevel.starScores.Count(s => Score >= s); } }

	public bool EndOfRound { get; set; }
	public Tile LastFromTile { get; set; }
	public Tile LastToTile { get; set; }
	public event Action turnComplete;

	IEnumerator timer;
	PossibleMatch hint;
	bool inGameOfferChecked;

	/// <summary>
	/// Called by RemoteOTA once the design data is loaded, on every load of the scene.
	/// </summary>
	public void Init()
	{
		GameStarted = Paused = EorScreenOn = false;
		State = GameState.WaitingForInput;
		// The map's counters show the saved amounts; paper is shown by SaveData.Start.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Coins, SaveData.Coins.ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Gems, SaveData.Gems.ToString());
		DailyStore.PossibleItems = RemoteOTA.Inst.GetDailyStoreItems();
		MonoSingleton<EffortChest>.Inst.Init();
		MonoSingleton<AdHandler>.Inst.StartHeyzap();
		// The server answered at boot unless the game went on offline from its saved data.
		ConnectionMonitor.UpdateConnection(!RemoteOTA.SkipDownload);
		MonoSingleton<AdHandler>.Inst.Init();
		ShowAdOffers();
	}

	/// <summary>
	/// The map's ad offers, each while its cooldown allows; back from a level, the interstitial
	/// comes before the map's own offer.
	/// </summary>
	void ShowAdOffers()
	{
		bool freeCoins = AdHandler.ReadyForAd(AdHandler.AdType.FreeCoins);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCoinsRewardAd, freeCoins);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeCoinsRewardAdNotification, freeCoins);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreePaperRewardAd, AdHandler.ReadyForAd(AdHandler.AdType.FreePaper));
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SpeedUpBoxTimerRewardAd, AdHandler.ReadyForAd(AdHandler.AdType.SpeedUpBoxTimer));
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SpeedUpFreeBoxRewardAd, AdHandler.ReadyForAd(AdHandler.AdType.SpeedUpFreeBox));
		if (SceneReload && AdHandler.ReadyForAd(AdHandler.AdType.Interstitial)) MonoSingleton<AdHandler>.Inst.ShowInterstitial();
		else if (AdHandler.ReadyForAd(AdHandler.AdType.MapGame)) MonoSingleton<AdHandler>.Inst.ShowMapGameOffer();
	}

	void Update()
	{
		if (ReadyForMatchCheck && GameStarted && BlocksSettled)
		{
			ReadyForMatchCheck = false;
			UpdateHint();
		}
		if (GameStarted && !EndOfRound && !inGameOfferChecked && InGameOfferDue())
		{
			inGameOfferChecked = true;
			if (AdHandler.ReadyForAd(AdHandler.AdType.InGameGame)) MonoSingleton<AdHandler>.Inst.ShowInGameGameOffer();
		}
	}

	/// <summary>
	/// The in-game ad offer is due once the time, moves or health left fall to the ad table's
	/// thresholds.
	/// </summary>
	bool InGameOfferDue()
	{
		LevelSegment segment = Levels.Inst.CurrentSegment;
		if (segment is TimeAttackSegment) return timer != null && MonoSingleton<Board>.Inst.TimeLeft <= AdHandler.InGameGameTriggerTimeThreshold;
		if (segment is TurnAttackSegment) return MonoSingleton<Board>.Inst.TurnsLeft <= AdHandler.InGameGameTriggerMovesThreshold;
		return segment is CombatSegment && Player.HealthPct <= AdHandler.InGameGameTriggerHealthThreshold;
	}

	/// <summary>
	/// Cameras are reset when the app comes back from the background.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (!paused && ResetCameras != null) ResetCameras();
	}

	public CurrencyProperties GetCurrencyProperties(Currency currency)
	{
		return currencies.First(c => c.currency == currency);
	}

	public ElementProperties GetElementProperties(Element element)
	{
		return elements.First(e => e.element == element);
	}

	public static void SetScore(int score, bool animate = true)
	{
		Score = score;
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CurrentScore, score.ToString());
		if (animate) UI.UpdateUiElement(AnimationField.DataField.CurrentScore, "Bump");
	}

	public void SetStars()
	{
		SaveData.SetStars(CurrentStars);
	}

	/// <summary>
	/// "m:ss", seconds cut to whole numbers as the segments show them.
	/// </summary>
	public static string TimeString(float time)
	{
		int seconds = (int)(time % 60);
		return (int)(time / 60) + ":" + (seconds < 10 ? "0" : "") + seconds;
	}

	#region Round
	public void StartRoundWithTransition()
	{
		SelectionLocked = true;
		MonoSingleton<UI>.Inst.TransitionScreen(StartRound);
	}

	public void RestartRoundWithTransition()
	{
		SelectionLocked = true;
		StopTimers();
		PanelManager.Inst.Transition(PanelID.LevelComplete, "Off");
		MonoSingleton<UI>.Inst.TransitionScreen(() =>
		{
			MonoSingleton<AttackQueue>.Inst.StopAttackQueue();
			foreach (Tile[] row in MonoSingleton<Board>.Inst.Tiles)
				foreach (Tile t in row)
					if (t.CurrentBlock)
					{
						Pooling.Destroy(t.CurrentBlock.gameObject);
						t.CurrentBlock = null;
					}
			foreach (TrapBlocker trap in FindObjectsOfType<TrapBlocker>()) Pooling.Destroy(trap.gameObject);
			StartRound();
		});
	}

	/// <summary>
	/// Sets up the current map node's level: pays its energy (unless already paid for), resets the
	/// round state, starts the segment and its characters, and fills the board.
	/// </summary>
	void StartRound()
	{
		if (!LevelPaidFor && !PaperDisabled)
		{
			SaveData.Paper = Mathf.Max(0, SaveData.Paper - Levels.Inst.CurrentLevel.energyRequired);
		}
		CurrentLevelSegment = 0;
		LevelSegment segment = Levels.Inst.CurrentSegment;
		Board board = MonoSingleton<Board>.Inst;
		EndOfRound = EorScreenOn = Paused = inGameOfferChecked = false;
		GameStarted = SelectionLocked = InitialAttack = true;
		MatchMade = UserSelection = false;
		State = GameState.WaitingForInput;
		LastFromTile = LastToTile = null;
		AnimatingBlocks = new List<Block>();
		MovingBlocks = new List<Block>();
		PendingExplosions = NotesWonInRound = 0;
		EasterHunt.CurrentRoundCollectedValue = 0;
		EasterHunt.CurrentRoundCollectedPositions = new List<GridPos>();
		EasterHunt.CurrentRoundCollectedAnalytics = new List<Dictionary<string, object>>();
		Board.ComboScore = 0;
		Board.sameElementMatches = null;
		Board.CloudSpawned = false;
		Board.Lanterns = new List<Block>();
		MonoSingleton<Traps>.Inst.Start();
		SetScore(0, false);
		Story.StoryActive = false;

		PanelManager.Inst.Transition(PanelID.Story, "Off");
		PanelManager.Inst.Transition(PanelID.LevelSelect, "Off");
		// The level select stays at the bottom of the back stack when it closes; in a round the
		// back button pauses instead, and resumes once the stack is empty again.
		PanelManager.Inst.BackStack.Clear();
		PanelManager.Inst.Transition(PanelID.GameBoard, "On");
		PanelManager.Inst.Transition(PanelID.HUD, "On");

		MonoSingleton<Player>.Inst.Init();
		MonoSingleton<Enemy>.Inst.Init();
		MonoSingleton<AttackQueue>.Inst.Init();
		MonoSingleton<UI>.Inst.playerAbilityBar.Reset(false, true);
		MonoSingleton<UI>.Inst.enemyAbilityBar.Reset(false, true);
		segment.Init();
		Turn = 1;
		CharacterManager.Inst.SpawnPlayerCharacter();
		CharacterManager.Inst.SpawnAbilityBar();

		board.boardUi.SetActive(true);
		board.ResetDarkenators();
		board.SpawnBlockers();
		board.Wipe(true, false);
		board.SpawnInitialTraps();

		// Exploration starts its countdown at each obstacle instead.
		if (segment is TimeAttackSegment && !(segment is ExplorationSegment))
			StartTimer(((TimeAttackSegment)segment).timeLimit);
		MonoSingleton<AdHandler>.Inst.RoundStarted();
		UpsightJalrovex.LevelStarted(CurrentMapNode.LevelNumber);
		StartCoroutine(EdUtils.WaitForCondition(() => BlocksSettled && !Board.InitialDrop, () =>
		{
			SelectionReady();
			NUF.Inst.ContinueTutorial();
		}));
	}

	/// <summary>
	/// The player's swap of two neighbouring tiles; the board checks it once both blocks arrive.
	/// </summary>
	public void ActionSwap(Tile from, Tile to)
	{
		LastFromTile = from;
		LastToTile = to;
		UserSelection = true;
		MatchMade = false;
		SelectionLocked = true;
		Board.PlayerMatchMade = true;
		HideHint();
		MonoSingleton<Board>.Inst.SwapBlocks(from, to);
		from.LerpBlock();
		to.LerpBlock();
		AudioController.Play("Swap");
		StartCoroutine(EdUtils.WaitForCondition(() => BlocksSettled, () => MonoSingleton<Board>.Inst.UpdateMatches()));
	}

	/// <summary>
	/// Swaps the last pair back after a swap that made no match; a sword or blast leaves no pair.
	/// </summary>
	public void RevertSelection()
	{
		UserSelection = false;
		if (LastFromTile && LastToTile)
		{
			MonoSingleton<Board>.Inst.SwapBlocks(LastFromTile, LastToTile);
			LastFromTile.LerpBlock();
			LastToTile.LerpBlock();
			AudioController.Play("Swap_Back");
		}
		LastFromTile = LastToTile = null;
		StartCoroutine(EdUtils.WaitForCondition(() => BlocksSettled, SelectionReady));
	}

	public void SelectionReady()
	{
		// A bomb trap that went off at the turn's end leaves its tile empty until the board drops
		// a block in; that drop's own round end opens input. While the enemy's move is still to
		// come, its own round end does.
		if (MonoSingleton<Board>.Inst.Tiles.Any(row => row.Any(t => !t.CurrentBlock)) || AttackQueue.PendingEnemyAttack) return;
		SelectionLocked = false;
		UpdateHint();
		// A tutorial panel waiting for a match moves on once the board is ready again.
		if (NUF.Inst.ContinueTutorialOnNextTurn && NUF.Inst.TutorialPlaying) NUF.Inst.ContinueTutorial();
	}

	public void TurnComplete()
	{
		if (turnComplete != null) turnComplete();
	}

	/// <summary>
	/// The enemy's attack blocks land as an attack from the enemy's bar, queued like the player's.
	/// </summary>
	public void EnemyAttack()
	{
		MonoSingleton<AttackQueue>.Inst.EnqueueAttack(new CharacterAttack(MonoSingleton<UI>.Inst.enemyAbilityBar));
	}

	public void PlayerAttackFinished()
	{
		AttackQueue.AttackInProgress = false;
	}

	public void EnemyAttackFinished()
	{
		AttackQueue.AttackInProgress = false;
	}

	/// <summary>
	/// Jalrovex has walked on stage, so the player may move.
	/// </summary>
	public void JalrovexArrived()
	{
		SelectionReady();
	}

	public void SetPause(bool paused)
	{
		Paused = paused;
		if (paused) MonoSingleton<AudioPauseHandler>.Inst.PauseAudio();
		else MonoSingleton<AudioPauseHandler>.Inst.UnpauseAudio();
	}
	#endregion

	#region Timer
	/// <summary>
	/// Counts Board.TimeLeft down while not paused; the limit counter flashes once flashTime
	/// seconds are left. At zero the board is allowed to settle and the segment's end is checked.
	/// </summary>
	public void StartTimer(float seconds, float flashTime = 0)
	{
		StopTimers();
		MonoSingleton<Board>.Inst.TimeLeft = seconds;
		StartCoroutine(timer = Countdown(flashTime));
	}

	public void StopTimers()
	{
		if (timer != null) StopCoroutine(timer);
		timer = null;
	}

	IEnumerator Countdown(float flashTime)
	{
		Board board = MonoSingleton<Board>.Inst;
		bool flashed = false;
		while (board.TimeLeft > 0)
		{
			yield return null;
			if (Paused || AdHandler.AdActive) continue;
			board.TimeLeft -= Time.deltaTime;
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, TimeString(board.TimeLeft));
			if (!flashed && board.TimeLeft <= flashTime)
			{
				flashed = true;
				MonoSingleton<UI>.Inst.limitLeftAnims[(int)Levels.Inst.CurrentSegment.type].SetTrigger("Red");
			}
		}
		SelectionLocked = true;
		HideHint();
		while (!BlocksSettled || Board.LoopInProgress || MonoSingleton<Effects>.Inst.AllActiveWisps.Count > 0)
			yield return null;
		timer = null;
		SelectionLocked = true;
		if (!EndOfRound && !board.BonusesSpawned) board.CheckEndConditions();
	}
	#endregion

	#region Hints
	/// <summary>
	/// Picks a possible move to hint at and shows it after hintDelay unless something hides it
	/// first.
	/// </summary>
	public void UpdateHint()
	{
		HideHint();
		MonoSingleton<Simulator>.Inst.UpdatePossibleMatches();
		List<PossibleMatch> matches = MonoSingleton<Simulator>.Inst.possibleMatches;
		hint = matches != null && matches.Count > 0 ? matches.GetRandom() : null;
		StartCoroutine(HintCoroutine = EdUtils.Delay(hintDelay, ShowHint));
	}

	public void ShowHint()
	{
		if (SelectionLocked) return;
		foreach (Block b in HintBlocks()) b.anim.SetBool("Hint", true);
	}

	public void HideHint()
	{
		if (HintCoroutine != null) StopCoroutine(HintCoroutine);
		foreach (Block b in HintBlocks()) b.anim.SetBool("Hint", false);
	}

	IEnumerable<Block> HintBlocks()
	{
		if (hint == null) yield break;
		Tile[][] tiles = MonoSingleton<Board>.Inst.Tiles;
		foreach (GridPos p in hint.fromTileMatchPositions.Concat(hint.toTileMatchPositions).Append(hint.fromTile).Append(hint.toTile))
			if (tiles.GetItem(p).CurrentBlock) yield return tiles.GetItem(p).CurrentBlock;
	}
	#endregion

	#region End
	/// <summary>
	/// A won round ends the level. A lost one shows the lose screen, from which a buffed retry can
	/// carry the round on.
	/// </summary>
	public void EndRound(bool won)
	{
		if (won)
		{
			LevelEnd(true);
			return;
		}
		EndOfRound = EorScreenOn = SelectionLocked = true;
		StopTimers();
		HideHint();
		if (GameStarted) UpsightJalrovex.LevelEnded(UpsightJalrovex.LevelCompletionType.Lost, CurrentMapNode.LevelNumber, Score, 0);
		AudioController.Play("Lose");
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Meta_BuffedRetryCost, Store.Inst.buffedRetryCost.ToString());
		PanelManager.Inst.Transition(PanelID.LevelComplete, "Lose");
		MonoSingleton<PromoLadder>.Inst.CheckFailPromoPopup();
	}

	/// <summary>
	/// Saves the high score, the stars and the story progress of a won level, awards what was
	/// collected and shows the level-complete screen.
	/// </summary>
	public void LevelEnd(bool won)
	{
		if (!won)
		{
			EndRound(false);
			return;
		}
		EndOfRound = EorScreenOn = SelectionLocked = true;
		StopTimers();
		HideHint();
		int level = CurrentMapNode.LevelNumber;
		bool firstPlay = Levels.Inst.CurrentLevel.IsFirstPlay;
		if (Score > SaveData.GetHiScore(level)) SaveData.SetHiScore(level, Score);
		UpsightJalrovex.LevelEnded(UpsightJalrovex.LevelCompletionType.Won, level, Score, CurrentStars);
		SaveData.Inst.IncrementStory();
		if (Levels.Inst.CurrentSegment is OrigamiSegment) SaveData.SetCaptured(((OrigamiSegment)Levels.Inst.CurrentSegment).rewardAllyCode);
		EasterHunt.AwardEggs();
		MonoSingleton<EffortChest>.Inst.S_Progress++;
		// The level's drop chances for the stars earned pick the container; each of its rewards,
		// in RewardType order, is then rolled with the first-clear or the replay values.
		LevelRewards = RemoteOTA.Inst.GetLevelRewards().Select((c, i) => new LevelRewardCategory { adRewardBonusGold = adRewardBonusGold[i], rewards = c.Select(r => firstPlay
			? new ChestReward { dropChance = r.dropChanceFirst, lowerLimit = r.lowerLimitFirst, upperLimit = r.upperLimitFirst }
			: new ChestReward { dropChance = r.dropChanceReplay, lowerLimit = r.lowerLimitReplay, upperLimit = r.upperLimitReplay }).ToList() }).ToArray();
		CurrentRewardContainer = (RewardContainer)EdUtils.GetWeightedRandomIndex(Levels.Inst.CurrentLevel.dropChances[Mathf.Max(CurrentStars, 1) - 1]);
		prevReward = new Reward(RewardType.Coins, 0);
		List<ChestReward> rewards = LevelRewards[(int)CurrentRewardContainer].rewards;
		for (int i = 0; i < rewards.Count; i++)
		{
			if (UnityEngine.Random.value > rewards[i].dropChance) continue;
			var reward = new Item { type = (RewardType)i, quantity = UnityEngine.Random.Range(rewards[i].lowerLimit, rewards[i].upperLimit + 1) };
			if (reward.type >= RewardType.Box_Common)
				for (int n = 0; n < reward.quantity; n++) MonoSingleton<Gatcha>.Inst.AddChest((Rarity)(reward.type - RewardType.Box_Common));
			else Store.Inst.AwardItem(reward);
			if (reward.type == RewardType.Coins) prevReward.amount = reward.quantity;
		}
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.RewardAmount, prevReward.amount.ToString());
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.RewardNotes, NotesWonInRound.ToString());
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.EorStars, true);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.BonusCoinsRewardAd, AdHandler.ReadyForAd(AdHandler.AdType.BonusCoins));
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.HighScore, SaveData.GetHiScore(level).ToString());
		PanelManager.Inst.Transition(PanelID.LevelComplete, "Win");
	}

	/// <summary>
	/// Leaves the level (or the level-complete screen) by loading the scene again with the title
	/// skipped, which reopens the map on the chapter last shown.
	/// </summary>
	public void ReturnToMap()
	{
		if (GameStarted && !EndOfRound) UpsightJalrovex.LevelEnded(UpsightJalrovex.LevelCompletionType.Quit, CurrentMapNode.LevelNumber, Score, 0);
		if (BonusCoins)
			SaveData.Coins += Mathf.CeilToInt(prevReward.amount * LevelRewards[(int)CurrentRewardContainer].adRewardBonusGold);
		BonusCoins = GameStarted = Paused = EorScreenOn = LevelPaidFor = false;
		SceneReload = true;
		FirstLaunch = false;
		PanelManager.SkipTitle = true;
		SceneManager.LoadScene(0);
	}

	public void Quit()
	{
		Application.Quit();
	}
	#endregion
}

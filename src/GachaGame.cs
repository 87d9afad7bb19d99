/*
 * Runs a timed tap-and-swipe rhythm minigame from entry through reward payout. Init picks
 * stagesPerGame random stages and sums the best possible score. StartCountDown counts down 3-2-1
 * and calls StartNextStage, which spawns a stage's parts through QueuePart and schedules itself
 * again until every picked stage has run; then EndGame and ShowEorRewards pay out. Each frame,
 * Update matches touches to spawned GachaGameUiPart objects, ActionGesture scores a finished
 * gesture against the part's TimeLeft, and a part that runs out calls Fail. Score, streak counters
 * and star count are shared fields that UpdateBar and UpdateStars read to animate the bar and
 * stars.
 */
using CustomUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaGame : MonoSingleton<GachaGame>
{
	/// <summary>
	/// Spawned from the pool in InitWithTransition and returned in Close; Init, Fail and EndGame
	/// drive its animator, so it must exist before Init runs.
	/// </summary>
	public Character JalrovexCharacter {get; private set;}
	public bool Active {get; private set;}
	public GameObject tapPrefab, swipePrefab;
	public Transform uiHolder;
	public RectTransform scoreFillBar;
	public GameObject gatchaObj;
	public Animator rewardsAnim, scoreFillAnim;
	public string jalrovexPrefabCode;
	public Animator countdownAnim, edgeGlowAnim;
	public Animator[] starAnims, eorStarAnims;
	public AnimationCurve fillCurve;
	/// <summary>
	/// Seconds on either side of a part's target time that count as perfect. GachaGameUiPart also
	/// uses it to time its Zone cue and the length of its late window.
	/// </summary>
	public float thresholdForPerfect;
	public int consecutivePerfectsForGlow;
	public int consecutiveExtraPerfectsForMaxGlow;
	public int consecutiveExtraPerfectsForCheer;
	public int consecutiveGoodsForClapLoss;
	public float failCooldownTime, swipeMaxTime;
	public int pointsForPerfect;
	public int pointsForGood;
	public float stageInterval;
	public int stagesPerGame;
	public float jalrovexPlayDelay;
	public float eorDelay;
	private GameObject prefab;
	/// <summary>
	/// Screen position saved at the end of the previous Update, read by CheckForGestureEnd through
	/// GetTouchPos.
	/// </summary>
	private Vector2 lastTouchPos;
	private GachaGameUiPart part;
	/// <summary>
	/// Indices into stages for this run, with repeats allowed; nextStage is the position of the
	/// next one to spawn.
	/// </summary>
	private int[] stageIndicies;
	private int nextStage;
	/// <summary>
	/// True from the frame a press begins until the press is released or a gesture completes.
	/// </summary>
	private bool touching;
	private GachaGameUiPart currentTouchPart;
	private List<GachaGameUiPart> currentParts;
	private int maxScore;
	private int currentScore;
	private float touchStartTime;
	private IEnumerator barCoroutine, jalrovexPlayCoroutine;
	private IEnumerator sadCoroutine;
	public GachaRewardSet[] rewardsPerStar;
	private bool failCooldownActive;
	private int consecutivePerfects;
	private int consecutiveGoods;
	private bool previousFail;
	private int currentStars;
	/// <summary>
	/// Score before the latest hit, the start point for the star and percentage animation in
	/// UpdateBar.
	/// </summary>
	private int prevScore;
	private float scoreBarProgress;

	public List<GachaSegment> stages;
	[Header("Debug Variables")]
	[Tooltip("Uses gizmos to show positions of parts in stage, set to zero for none")]
	public int showStageNum;

	public void InitWithTransition()
	{
		JalrovexCharacter = Pooling.Instantiate(CharacterManager.AllyLookup[jalrovexPrefabCode].CurrentLevel.LoadPrefab(), MonoSingleton<CharacterManager>.Inst.centerSpawnLocator, null, null).GetComponent<Character>();
		JalrovexCharacter.transform.localScale = EdUtils.Vec3(JalrovexCharacter.scaleNormal);

		MonoSingleton<PanelManager>.Inst.Transition(PanelID.Title, "Off");
		MonoSingleton<Map>.Inst.anim.gameObject.SetActive(false);

		// In the tutorial flow, Transition only shows the panels and the tutorial continues; Init
		// is not called here in that case.
		if (NUF.PromptGatchaOnReturnToMap)
			MonoSingleton<UI>.Inst.TransitionScreen(Transition, MonoSingleton<NUF>.Inst.ContinueTutorial);
		else
			MonoSingleton<UI>.Inst.TransitionScreen(() => Init(true), null);


		// Combat audio is muted for the minigame and restored in ShowEorRewards and Close.
		AudioController.SetCategoryVolume("Combat", 0f);

		MonoSingleton<Map>.Inst.DestroyMapInstance();
	}
	public void Transition()
	{
		gatchaObj.SetActive(true);
		uiHolder.parent.gameObject.SetActive(true);

		MonoSingleton<PanelManager>.Inst.Transition(PanelID.CaptureGame, "On");
	}

	public void Init(bool transition)
	{
		// Per-run state is reset; clearing touching means a press still held from the menu is
		// treated as a new press on the next frame.
		nextStage = 0;
		consecutivePerfects = 0;
		currentStars = 0;
		prevScore = 0;
		currentTouchPart = null;

		Active = true;
		touching = false;

		if (transition)
		{
			gatchaObj.SetActive(true);
			uiHolder.parent.gameObject.SetActive(true);

			MonoSingleton<PanelManager>.Inst.Transition(PanelID.CaptureGame, "On");
		}
		
		// Max score is every part of the stages picked below hit perfectly.
		currentScore = maxScore = 0;

		// Shifts the fill bar left by its own width so it shows empty; UpdateBar moves it right by
		// the width times the score fraction.
		scoreFillBar.anchoredPosition3D = scoreFillBar.anchoredPosition3D.SetX(-scoreFillBar.rect.width);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaPercentage, "0%");

		foreach (var anim in starAnims)
			anim.Play("Spawn", 0, 0);

		AudioController.StopCategory("Music");

		// Stages are drawn independently, so one stage can appear more than once. Example: two
		// picks of a stage with 4 parts and pointsForPerfect 100 give maxScore 800.
		stageIndicies = new int[stagesPerGame];
		for (int i = 0; i < stagesPerGame; i++)
		{
			stageIndicies[i] = UnityEngine.Random.Range(0, stages.Count);
			maxScore += stages[stageIndicies[i]].parts.Count * pointsForPerfect;
		}

		// Parts only begin spawning when the countdown finishes, about four seconds later.
		StartCoroutine(StartCountDown());

		JalrovexCharacter.characterAnim.SetTrigger("In");
	}

	private IEnumerator StartCountDown()
	{
		yield return new WaitForSeconds(1);

		AudioController.Play("Gatcha_Backing");
		AudioController.Play("Guitar");

		AudioController.Play("Crowd_Low");
		AudioController.Play("Crowd_High");

		countdownAnim.SetTrigger("On");
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Countdown, "3");
		yield return new WaitForSeconds(1);

		countdownAnim.SetTrigger("Bump");
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Countdown, "2");
		yield return new WaitForSeconds(1);

		countdownAnim.SetTrigger("Bump");
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Countdown, "1");
		yield return new WaitForSeconds(1);

		StartNextStage();
		countdownAnim.SetTrigger("Off");
	}

	public void Close()
	{
		MonoSingleton<Map>.Inst.anim.gameObject.SetActive(true);
		MonoSingleton<Map>.Inst.anim.Play("Scroll_Idle", 0, 0);
		MonoSingleton<Map>.Inst.OpenScroll();
		AudioController.StopCategory("Music");
		AudioController.Play("Music_Map");
		AudioController.SetCategoryVolume("Combat", 1);
		edgeGlowAnim.Play("Off");
		MonoSingleton<Map>.Inst.ShowBackUi();
		MonoSingleton<Map>.Inst.ShowMapCurrencyUi();
		Pooling.Destroy(JalrovexCharacter.gameObject);
		gatchaObj.SetActive(false);
	}

	public void Update()
	{
		if (!Active) return;

		// A new press records its start time, used for the swipe time limit, and tries to claim a
		// part under the finger.
		if (!touching && ((Input.touchCount > 0) || Input.GetMouseButton(0)))
		{
			touching = true;
			touchStartTime = Time.time;
			currentTouchPart = CheckForGestureStart();
		}
		else if (touching)
		{
			// With no part claimed yet, the search repeats each frame, so sliding onto a part
			// still starts a gesture.
			if (currentTouchPart)
			{
				if (CheckForGestureEnd())
				{
					ActionGesture();
					touching = false;
					currentTouchPart = null;
				}
			}
			else
				currentTouchPart = CheckForGestureStart();

			// Releasing ends the press even if the claimed part was never completed;
			// currentTouchPart stays set until the next press overwrites it.
			if (Input.touchCount == 0 && !Input.GetMouseButton(0))
				touching = false;
		}

		// Stored after the checks, so the next frame's end check compares this frame's position.
		lastTouchPos = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
	}

	private GachaGameUiPart CheckForGestureStart()
	{
		// currentParts stays null until the first stage spawns.
		if (currentParts == null) return null;

		foreach (var part in currentParts)
		{
			if (!part.Active)
				continue;

			Vector2 partPos = part.touchStartPoint.position;
			// Projects the touch into the world at the part's distance from the camera, so it can
			// be compared with world positions.
			Vector2 touchPos = GetTouchPos((part.touchStartPoint.position - MonoSingleton<UI>.Inst.cam.transform.position).magnitude, false);

			Debug.DrawLine((Vector3)touchPos + Vector3.forward, (Vector3)partPos + Vector3.forward, Color.red);

			// The first active part in spawn order that lies within touchDist wins; swipe parts
			// show their Active cue when claimed.
			if ((touchPos - partPos).magnitude < part.touchDist)
			{
				if (part.type == GachaPart.Type.Swipe)
					part.anim.SetTrigger("Active");

				return part;
			}
		}

		return null;
	}
	private bool CheckForGestureEnd()
	{
		Vector2 posEnd = currentTouchPart.touchEndPoint.position;
		// Tests the end point against the previous frame's touch, projected to the start point's
		// depth.
		Vector2 checkPos = GetTouchPos((currentTouchPart.touchStartPoint.position - MonoSingleton<UI>.Inst.cam.transform.position).magnitude, true);

		return (checkPos - posEnd).magnitude < currentTouchPart.touchDist;
	}
	private void ActionGesture()
	{
		// Saved so UpdateBar animates the stars from the score before this hit.
		prevScore = currentScore;

		// Stopping the part's coroutines cancels its countdown and Out timer, so a completed part
		// never reaches Fail.
		currentTouchPart.Complete();
		currentTouchPart.StopAllCoroutines();
		// Restores the volume that Fail lowers to 0.1.
		AudioController.SetCategoryVolume("Gatcha", 1f);

		switch (currentTouchPart.type)
		{
			case GachaPart.Type.Tap:
				AudioController.Play("Gatcha_Note");
				break;
			case GachaPart.Type.Swipe:
				Vector3 rotation = currentTouchPart.rotateT.eulerAngles;
				// The swipe's rotation picks the strum sound: a z angle under 180 degrees plays
				// down, otherwise up.
				if (rotation.z % 360 < 180)
					AudioController.Play("Gatcha_StrumDown");
				else
					AudioController.Play("Gatcha_StrumUp");
				break;
		}

		if (previousFail)
		{
			previousFail = false;
			edgeGlowAnim.Play("Off", 0, 0f);
		}
		scoreFillAnim.SetTrigger("Glow");

		// A perfect needs the hit within thresholdForPerfect on either side of the target, because
		// TimeLeft goes negative once the part runs late; swipes slower than swipeMaxTime from the
		// press start count only as good. Example: with a threshold of 0.2, a TimeLeft of 0.15 or
		// -0.1 is perfect, and 0.3 is good.
		if (Mathf.Abs(currentTouchPart.TimeLeft) < thresholdForPerfect && !(currentTouchPart.type == GachaPart.Type.Swipe && Time.time - touchStartTime > swipeMaxTime))
		{
			currentScore += pointsForPerfect;
			AudioController.Play("Perfect");
			currentTouchPart.anim.SetTrigger("Perfect");
			RandomSuccessAnimation();
			if (jalrovexPlayCoroutine != null)
				StopCoroutine(jalrovexPlayCoroutine);

			consecutivePerfects++;
			if (consecutivePerfects == consecutivePerfectsForGlow)
			{
				edgeGlowAnim.Play("On", 0, 0f);
				AudioController.SetCategoryVolume("Crowd_Low", 1);
				AudioController.Play("Crowd_Start");
			}
			if (consecutivePerfects == (consecutivePerfectsForGlow + consecutiveExtraPerfectsForCheer))
				AudioController.SetCategoryVolume("Crowd_High", 1);

			// Glow strength ramps from 0 at the glow threshold up to 1 after
			// consecutiveExtraPerfectsForMaxGlow more perfects. Example: a glow threshold of 3
			// with 4 extra gives (5-3)/4 = 0.5 on the fifth perfect in a row.
			if (consecutivePerfects >= consecutivePerfectsForGlow)
				edgeGlowAnim.SetFloat("Glow", Mathf.Clamp01((consecutivePerfects - consecutivePerfectsForGlow) / ((float)consecutiveExtraPerfectsForMaxGlow)));

			consecutiveGoods = 0;
		}
		else
		{
			currentScore += pointsForGood;
			currentTouchPart.anim.SetTrigger("Good");
			RandomSuccessAnimation();

			// A good breaks a perfect streak, so a lit glow and the loud crowd are switched off.
			if (consecutivePerfects >= consecutivePerfectsForGlow)
			{
				edgeGlowAnim.Play("Off", 0, 0f);
				AudioController.SetCategoryVolume("Crowd_High", 0);
			}
			consecutivePerfects = 0;

			consecutiveGoods++;
			// The equality test fires once per run of goods; the count resets on a perfect or a
			// fail.
			if (consecutiveGoods == consecutiveGoodsForClapLoss)
				AudioController.SetCategoryVolume("Crowd_Low", 0);
		}

		UpdateBar();
	}

	private void RandomSuccessAnimation()
	{
		// The integer Random.Range excludes 3, so each of the three reactions can be picked.
		switch (UnityEngine.Random.Range(0, 3))
		{
			case 0:
				JalrovexCharacter.characterAnim.SetTrigger("Perfect");
				break;
			case 1:
				JalrovexCharacter.characterAnim.SetTrigger("Great");
				break;
			case 2:
				JalrovexCharacter.characterAnim.SetTrigger("Good");
				break;
		}
	}

	public void Fail(GachaGameUiPart ggp)
	{
		AudioController.SetCategoryVolume("Gatcha", 0.1f);
		AudioController.Play("Twang");

		JalrovexCharacter.characterAnim.SetTrigger("Fail");
		JalrovexCharacter.characterAnim.SetFloat("Health", 0);
		// Restarts the Health recovery. It runs on the Game singleton, so StopAllCoroutines on
		// this object, as in debug EndGame, leaves it running.
		if (sadCoroutine != null)
			MonoSingleton<Game>.Inst.StopCoroutine(sadCoroutine);

		// Over five seconds, Health follows the timer value and is set to 1 at the end.
		MonoSingleton<Game>.Inst.StartCoroutine(sadCoroutine = EdUtils.TimerLoop(5, f => { JalrovexCharacter.characterAnim.SetFloat("Health", f); }, () => { JalrovexCharacter.characterAnim.SetFloat("Health", 1); }, false));

		AudioController.SetCategoryVolume("Crowd_Low", 0);
		// The crowd failure sound plays only when the miss breaks a glowing streak.
		if (consecutivePerfects >= consecutivePerfectsForGlow)
		{
			AudioController.SetCategoryVolume("Crowd_High", 0);
			AudioController.Play("Crowd_Fail");
		}

		consecutivePerfects = 0;
		consecutiveGoods = 0;
		edgeGlowAnim.Play("Red", 0, 0f);

		// ActionGesture clears this flag and switches the red glow off on the next hit.
		previousFail = true;
	}

	public bool FailCooldownActive()
	{
		return failCooldownActive;
	}

	private void UpdateBar()
	{
		// Only one bar animation runs at a time; a new hit restarts it from wherever the bar
		// currently is.
		if (barCoroutine != null) StopCoroutine(barCoroutine);

		Vector3 prevBarPos = scoreFillBar.anchoredPosition3D;
		// The target x is -width + width * score / maxScore. Example: a width of 400 and a score
		// of 150 out of 300 give -200, half filled.
		Vector3 tgtBarPose = scoreFillBar.anchoredPosition3D.SetX(-scoreFillBar.rect.width + scoreFillBar.rect.width * (currentScore / (float)maxScore));

		StartCoroutine(barCoroutine = EdUtils.TimerLoop(fillCurve.Duration(), f =>
		{
			scoreFillBar.anchoredPosition3D = Vector3.Lerp(prevBarPos, tgtBarPose, fillCurve.Evaluate(f));
			UpdateStars(Mathf.Lerp(prevScore, currentScore, fillCurve.Evaluate(f)));
		}, () =>
		{
			scoreFillBar.anchoredPosition3D = tgtBarPose;
			UpdateStars(currentScore);
		}, false));

	}

	private void UpdateStars(float score)
	{
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaPercentage, (int)(100 * score / maxScore) + "%");

		// Stars unlock at 33%, 66% and 99% of maxScore, at most one per call. Example: 100 out of
		// 300 is 0.333, enough for the first star.
		if (score / maxScore >= ((currentStars + 1) * 0.33f))
		{
			starAnims[currentStars].SetTrigger("Complete");
			currentStars++;
		}
	}

	private IEnumerator ShowEorRewards()
	{
		AudioController.SetCategoryVolume("Combat", 1);
		GachaReward reward = GetRandomReward();
		// The upper bound is maxAmount + 1 because the integer Random.Range excludes its maximum,
		// so maxAmount itself can be drawn.
		int rewardAmount = UnityEngine.Random.Range(reward.minAmount, reward.maxAmount + 1);

		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, string.Empty);
		UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(ImageField.DataField.GachaRewardCurrency, reward.currency.Properties().icon);
		UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(ColourField.DataField.GachaReward, reward.currency.Properties().colour);

		if (currentStars > 0)
		{
			// Stars are revealed one at a time, capped by the number of end-of-round star
			// animators.
			for (int i = 0; i < currentStars && i < eorStarAnims.Length; i++)
			{
				yield return new WaitForSeconds(MonoSingleton<UI>.Inst.starDelay);

				eorStarAnims[i].SetTrigger("On");
				AudioController.Play("Star");
			}

			yield return new WaitForSeconds(MonoSingleton<UI>.Inst.starDelay);
		}

		// Counts the reward up from 0 before the currency bar is shown.
		yield return StartCoroutine(EdUtils.TimerLoop(fillCurve.Duration(), f => { UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, ((int)Mathf.Lerp(0, rewardAmount, fillCurve.Evaluate(f))).ToString()); }, () => { UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, rewardAmount.ToString()); }, false));

		yield return new WaitForSeconds(1);

		MonoSingleton<Map>.Inst.ShowUi(Map.UiElement.MainCurrency);
		yield return new WaitForSeconds(0.5f);

		int prev;
		switch (reward.currency)
		{
			case Currency.Coins:
				MonoSingleton<Map>.Inst.uiElementAnims[(int)Map.UiElement.MainCurrency].SetTrigger("PaperGlow");
				// Captures the balance before the transfer; the displayed count animates toward
				// the new total, and the saved value is written only when the animation ends.
				prev = SaveData.Coins;
				yield return StartCoroutine(EdUtils.TimerLoop(fillCurve.Duration(), f =>
				{
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, ((int)Mathf.Lerp(rewardAmount, 0, fillCurve.Evaluate(f))).ToString());
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Coins, ((int)Mathf.Lerp(prev, rewardAmount + prev, fillCurve.Evaluate(f))).ToString());
				}, () =>
				{
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, 0.ToString());
					SaveData.Coins = rewardAmount + prev;
					rewardsAnim.SetTrigger("Button");
				}, false));
				break;
			case Currency.Gems:
				MonoSingleton<Map>.Inst.uiElementAnims[(int)Map.UiElement.MainCurrency].SetTrigger("GemGlow");
				prev = SaveData.Gems;
				yield return StartCoroutine(EdUtils.TimerLoop(fillCurve.Duration(), f =>
				{
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, ((int)Mathf.Lerp(rewardAmount, 0, fillCurve.Evaluate(f))).ToString());
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Gems, ((int)Mathf.Lerp(prev, rewardAmount + prev, fillCurve.Evaluate(f))).ToString());
				}, () =>
				{
					UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.GachaReward, 0.ToString());
					SaveData.Gems = rewardAmount + prev;
					rewardsAnim.SetTrigger("Button");
				}, false));
				break;
			case Currency.Notes:
				break;
			case Currency.Paper:
				break;
		}
	}

	private GachaReward GetRandomReward()
	{
		float pctForReward = 0;
		float rand = UnityEngine.Random.Range(0f, 1f);

		// Reward chances are cumulative in list order; if they sum below the random roll the last
		// reward is used. No stars earn an empty reward.
		if (currentStars == 0)
			return new GachaReward();
		// Example with chances 0.5, 0.3 and 0.2 and a roll of 0.65: the totals are 0.5 and then
		// 0.8, so the second reward is returned. The set is indexed by star count minus one.
		for (int i = 0; i < rewardsPerStar[currentStars - 1].possibleRewards.Length; i++)
		{
			pctForReward += rewardsPerStar[currentStars - 1].possibleRewards[i].pctChance;
			if (rand < pctForReward)
				return rewardsPerStar[currentStars - 1].possibleRewards[i];
		}

		return rewardsPerStar[currentStars - 1].possibleRewards.Last();
	}

	private Vector2 GetTouchPos(float depth, bool prevPos)
	{
		Vector2 touchPos;

		// With prevPos set, this reads lastTouchPos instead of live input.
		if (prevPos)
			touchPos = lastTouchPos;
		else
			touchPos = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;

		// Walks the ray from the UI camera through the screen point by depth units, placing the
		// touch about as far from the camera as the part.
		Ray ray = MonoSingleton<UI>.Inst.cam.ScreenPointToRay(touchPos);
		return ray.origin + (ray.direction * depth);
	}

	public void StartNextStage()
	{
		// Called after the countdown and again by each stage's timer; once every picked stage has
		// spawned, the next call ends the game.
		if (nextStage == stageIndicies.Length)
			StartCoroutine(EndGame());
		else
		{
			SpawnStageParts(stageIndicies[nextStage]);
			nextStage++;
		}
	}

	public IEnumerator EndGame(bool debug = false)
	{
		// The debug path cancels the running stage timers and grants three stars.
		if (debug)
		{
			StopAllCoroutines();
			currentStars = 3;
		}
		if (jalrovexPlayCoroutine != null)
			StopCoroutine(jalrovexPlayCoroutine);

		yield return new WaitForSeconds(1.5f);

		// Any score above zero plays Victory.
		if (currentScore > 0)
			JalrovexCharacter.characterAnim.SetTrigger("Victory");
		else
			JalrovexCharacter.characterAnim.SetTrigger("Fail");
		// Shows the gacha entry only when the saved notes cover the store cost.
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.GachaUnlocked, SaveData.Notes >= MonoSingleton<Store>.Inst.gatchaCost.cost);

		yield return new WaitForSeconds(eorDelay);

		AudioController.Play("Crowd_Start");
		AudioController.Stop("Guitar");

		AudioController.SetCategoryVolume("Crowd_Low", 0);
		AudioController.SetCategoryVolume("Crowd_High", 0);
		AudioController.Stop("Crowd_Low");
		AudioController.Stop("Crowd_High");

		MonoSingleton<PanelManager>.Inst.Transition(PanelID.MusicResults, "On");

		StartCoroutine(ShowEorRewards());
		// Update stops handling input once the results start.
		Active = false;
	}

	public void SpawnStageParts(int currentStage)
	{
		// Parts left from the previous stage are returned to the pool before new ones are queued.
		if (currentParts == null)
			currentParts = new List<GachaGameUiPart>();
		else
		{
			foreach (var gp in currentParts)
				Pooling.Destroy(gp.gameObject);
			currentParts.Clear();
		}

		float timer = 0;
		foreach (var gp in stages[currentStage].parts)
		{
			QueuePart(gp);
			// Stage length is the latest part end time. Example: a part at 0 lasting 2s and a part
			// at 1.5 lasting 1s give 2.5s, after which StartNextStage runs; the timer pauses with
			// the game.
			timer = Mathf.Max(timer, gp.startTime + gp.duration);
		}

		StartCoroutine(EdUtils.PausableTimerLoop(timer, null, StartNextStage, () => Game.Paused, false));
	}

	public void QueuePart(GachaPart gp)
	{
		// Each part waits its own startTime, pausing with the game, before spawning; no part
		// spawns while the fail cooldown flag is set.
		StartCoroutine(EdUtils.PausableTimerLoop(gp.startTime, null, () =>
		{
			if (!FailCooldownActive())
			{
				switch (gp.type)
				{
					case GachaPart.Type.Tap:
						prefab = tapPrefab;
						break;
					case GachaPart.Type.Swipe:
						prefab = swipePrefab;
						break;
				}

				AudioController.Play("Popup");
				// Places the part at its position with z forced to the effects depth; Trigger
				// starts its timers and returns the same component.
				part = Pooling.Instantiate(prefab, uiHolder, gp.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null, null).GetComponent<GachaGameUiPart>().Trigger(gp.duration, gp.size);
				if (gp.type == GachaPart.Type.Swipe)
					part.rotateT.rotation = Quaternion.Euler(0, 0, gp.rotation);
				// Parts are added in spawn order, which sets their priority in
				// CheckForGestureStart.
				currentParts.Add(part);
			}
		}, () => Game.Paused, false));
	}
}

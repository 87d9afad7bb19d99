/*
 * Spawns and animates the board's visual effects: slice flashes along a row or column, the spirit
 * candle boost, and wisps, which are pooled objects that fly from a board position to a target and
 * apply a result there. Each wisp subclass registers itself in AllActiveWisps when it is built,
 * but moves only once its Float method is called, which starts a timer coroutine on the Effects
 * singleton. The path bends from the start through a random exit point toward a target whose
 * position is read again on every tick. On arrival the wisp applies its result, holds on the
 * target for a trail-length period, then unregisters and returns to the pool; ClearWisps cancels
 * every coroutine running on Effects at once.
 */
using System;
using System.Collections.Generic;
using CustomUtils;
using UnityEngine;

public class Effects : MonoSingleton<Effects>
{
	public Effects() {
	}
	/// <summary>
	/// Z value given to every effect and wisp this class spawns, and to each target position a wisp
	/// lerps toward, so effects stay on one depth plane.
	/// </summary>
	public float effectsDepth;
	public GameObject sliceEffectPrefab;
	public GameObject healEffectPrefab;
	public GameObject lightningEffectPrefab;
	public GameObject paperSwirlEffectPrefab;
	public GameObject failEffectPrefab;
	public GameObject victoryStarsEffectPrefab;
	public GameObject spiritCandleEffectPrefab;
	public GameObject xEffectPrefab;
	public GameObject arrowsEffectPrefab;
	public bool spawnSingleDamageWisp;
	public float wispTrailTime;
	/// <summary>
	/// Exit-point distance range shared by ChargeWisp and GeneralWisp; DamageWisp and TrapWisp use
	/// the damage range below instead.
	/// </summary>
	public float minChargeFloatDist;
	public float maxChargeFloatDist;
	public float minChargeFloatTime;
	public float maxChargeFloatTime;
	public AnimationCurve chargeSpeedOverTime;
	public GameObject damageWispPrefab;
	public float minDamageFloatDist;
	public float maxDamageFloatDist;
	public float minDamageFloatTime;
	public float maxDamageFloatTime;
	public float minGeneralWispFloatTime;
	public float maxGeneralWispFloatTime;
	public float playerDamageFloatTime;
	public AnimationCurve damageSpeedOverTime;
	public float trapWispTime;
	public float sliceTime;
	public float sliceSpeed;
	public float sliceSpawnDistance;
	/// <summary>
	/// Time of the last Ability_Impact sound from any wisp type, shared so the sound reset check in
	/// the arrival callbacks spans all of them.
	/// </summary>
	private float matchSoundLastPlayTime;
	public List<Effects.Wisp> AllActiveWisps
	{
		get;
		protected set;
	}
	private void Awake() {
		this.AllActiveWisps = new List<Effects.Wisp>();
	}
	/// <summary>
	/// Walks backward so RemoveAt does not shift an unvisited entry into the index just checked;
	/// wisps whose objects went inactive are dropped without raising onDestroy.
	/// </summary>
	private void Update() {
		for (int i = this.AllActiveWisps.Count - 1; i >= 0; i--) {
			if (!this.AllActiveWisps[i].T.gameObject.activeInHierarchy) {
				this.AllActiveWisps.RemoveAt(i);
			}
		}
	}
	public void ClearWisps() {
		// Stops every coroutine on Effects, including the float timers of all wisps and the
		// delayed CandleBonus from SpawnSpiritCandle, so no arrival callback runs afterwards.
		MonoSingleton<Effects>.Inst.StopAllCoroutines();
		for (int i = this.AllActiveWisps.Count - 1; i >= 0; i--) {
			// Objects go back through Pooling without CallOnDestroy, so onDestroy handlers are not
			// raised for cleared wisps.
			Pooling.Destroy(this.AllActiveWisps[i].T.gameObject);
			this.AllActiveWisps.RemoveAt(i);
		}
	}
	public void SpawnSlashHorizontal(int row) {
		// Centres the slice on the tile at column index 3 of the given row; Play with normalized
		// time 0 restarts the Horizontal state even on a reused pooled object.
		Pooling.Instantiate(this.sliceEffectPrefab, MonoSingleton<UI>.Inst.blockScoreHolder, MonoSingleton<Board>.Inst.Tiles[row][3].RT.position.SetZ(this.effectsDepth), null, null).GetComponent<Animator>().Play("Horizontal", 0, 0f);
	}
	public void SpawnSlashVertical(int col) {
		// Mirror of SpawnSlashHorizontal, centred on the tile at row index 3 of the given column.
		Pooling.Instantiate(this.sliceEffectPrefab, MonoSingleton<UI>.Inst.blockScoreHolder, MonoSingleton<Board>.Inst.Tiles[3][col].RT.position.SetZ(this.effectsDepth), null, null).GetComponent<Animator>().Play("Vertical", 0, 0f);
	}
	public void SpawnSpiritCandle() {
		AudioController.Play("Boost_Spirit");
		// In a time attack segment the game timers are stopped for the length of the candle
		// effect.
		if (MonoSingleton<Levels>.Inst.CurrentSegment is TimeAttackSegment) {
			MonoSingleton<Game>.Inst.StopTimers();
		}
		Pooling.Instantiate(this.spiritCandleEffectPrefab, MonoSingleton<UI>.Inst.hudHolder, null, null, null);
		MonoSingleton<Board>.Inst.SetDarken(DarkenatorType.Full, true, true, null, 5f);
		// The bonus runs 5.25 seconds later through a coroutine on Effects, so ClearWisps before
		// then cancels it.
		base.StartCoroutine(ZennoNix.Delay(5.25f, MonoSingleton<Boosts>.Inst.CandleBonus));
	}
	public class Wisp
	{
		public Transform T
		{
			get;
			protected set;
		}
		public float PositionInMatch
		{
			get;
			protected set;
		}
		public TrailRenderer Trail
		{
			get;
			protected set;
		}
		public event Action<Effects.Wisp> onDestroy;
		/// <summary>
		/// Unregisters before raising onDestroy, so handlers already see the wisp gone from
		/// AllActiveWisps.
		/// </summary>
		public void CallOnDestroy() {
			MonoSingleton<Effects>.Inst.AllActiveWisps.Remove(this);
			if (this.onDestroy != null) {
				this.onDestroy(this);
			}
		}
	}
	public class ChargeWisp : Effects.Wisp
	{
		private bool enemy;
		public AbilityBar AbilityBar
		{
			get;
			private set;
		}
		/// <summary>
		/// Spawns the Ability element's charge effect, tints every trail material with the owning
		/// character's element colour, and registers the wisp both in
		/// AttackQueue.CurrentChargeWisps and in AllActiveWisps.
		/// </summary>
		public ChargeWisp(Vector3 position, AbilityBar abilityBar, float positionInMatch, bool enemy = false) {
			this.enemy = enemy;
			PositionInMatch = positionInMatch;
			T = Pooling.Instantiate(JalrovexUtils.Properties(Element.Ability).chargeEffect, position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null);
			Trail = T.GetComponent<TrailRenderer>();
			Trail.materials.ForEach(delegate (Material m) {
				m.SetColor("_Color", JalrovexUtils.Properties(abilityBar.Character.element).effectColour);
			});
			Trail.time = MonoSingleton<Effects>.Inst.wispTrailTime;
			AbilityBar = abilityBar;
			AudioController.Play("Ability_Spawn");
			AttackQueue.CurrentChargeWisps.Add(this);
			MonoSingleton<Effects>.Inst.AllActiveWisps.Add(this);
		}
		public void FloatToBar() {
			Vector3 origin = T.position;
			Transform target = AbilityBar.chargeEffectTarget;
			// Random direction with y in the range 0 to 1, so the exit point lies level with or
			// above the origin; if both random components come out near zero, normalized gives a
			// zero vector and the exit point equals the origin.
			Vector3 exitPoint = origin + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, 1f)).normalized * UnityEngine.Random.Range(MonoSingleton<Effects>.Inst.minChargeFloatDist, MonoSingleton<Effects>.Inst.maxChargeFloatDist);
			// With blockMovementTime 0.5 and wispTrailTime 0.25 this is 0.75 / 0.5 = 1.5; since
			// Vector3.Lerp clamps t to 1, the wisp reaches the bar once the curve value passes 1 /
			// 1.5, about 0.67, before the timer ends.
			float speedMultiplier = (MonoSingleton<Game>.Inst.blockMovementTime + MonoSingleton<Effects>.Inst.wispTrailTime) / MonoSingleton<Game>.Inst.blockMovementTime;
			// Duration grows with PositionInMatch: with min 0.3, max 0.6, position 0.5 and trail
			// 0.2 it is 0.3 + 0.15 + 0.2 = 0.65 seconds.
			MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(MonoSingleton<Effects>.Inst.minChargeFloatTime + (MonoSingleton<Effects>.Inst.maxChargeFloatTime - MonoSingleton<Effects>.Inst.minChargeFloatTime) * PositionInMatch + MonoSingleton<Effects>.Inst.wispTrailTime, delegate (float f) {
				// Blends from the origin toward a point sliding from the exit point to the bar,
				// giving a curved path that ends on the bar when t reaches 1.
				T.position = Vector3.Lerp(origin, Vector3.Lerp(exitPoint, target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), MonoSingleton<Effects>.Inst.chargeSpeedOverTime.Evaluate(f) * speedMultiplier), MonoSingleton<Effects>.Inst.chargeSpeedOverTime.Evaluate(f) * speedMultiplier);
			}, delegate {
				if (enemy) {
					MonoSingleton<UI>.Inst.enemyAbilityBar.Add(1f);
					Enemy.Character.lightingAnim.SetFloat("FillType", (float)Enemy.Character.element);
					Enemy.Character.lightingAnim.SetTrigger("AbilityFill");
				} else {
					MonoSingleton<Player>.Inst.SpecialFill(AbilityBar.Character);
					// The StoryLevel bound check keeps the tutorialSets index in range; only while
					// an unplayed InstantAbilityCharge tutorial set is current does the bar get
					// filled with positive infinity instead of 1.
					if (SaveData.StoryLevel < MonoSingleton<NUF>.Inst.tutorialSets.Count && MonoSingleton<NUF>.Inst.tutorialSets[SaveData.StoryLevel].action == TutorialSet.SpecialAction.InstantAbilityCharge && !MonoSingleton<NUF>.Inst.CurrentTutorialSetPlayed) {
						AbilityBar.Add(float.PositiveInfinity);
					} else {
						AbilityBar.Add(1f);
					}
				}
				// When more than abilitySoundResetTime has passed since any wisp's last impact
				// sound, the audio item's _lastChosen is set back to -1 before playing.
				if (MonoSingleton<AudioParameters>.Inst.abilitySoundResetTime < Time.time - MonoSingleton<Effects>.Inst.matchSoundLastPlayTime) {
					AudioController.GetAudioItem("Ability_Impact")._lastChosen = -1;
				}
				AudioController.Play("Ability_Impact");
				MonoSingleton<Effects>.Inst.matchSoundLastPlayTime = Time.time;
				T.GetChild(0).GetComponent<Animator>().SetTrigger("Despawn");
				// Pins the wisp on the target for the trail's duration so the trail can close up,
				// then unregisters it and returns it to the pool, in that order.
				MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(Trail.time, delegate (float f) {
					T.position = target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth);
				}, delegate {
					CallOnDestroy();
					Pooling.Destroy(T.gameObject);
				}, false));
			}, false));
		}
	}
	public class GeneralWisp : Effects.Wisp
	{
		public Tile tileCache;
		private GameObject SpawnOnFinish;
		public Transform Target
		{
			get;
			private set;
		}
		public Action OnFinish
		{
			get;
			private set;
		}
		public Tile tile
		{
			get;
			private set;
		}
		public bool UiCam
		{
			get;
			private set;
		}
		public float AdditionalTime
		{
			get;
			private set;
		}
		/// <summary>
		/// Variant whose arrival runs the OnFinish callback; no trail is fetched, so the trail hold
		/// at the end uses wispTrailTime directly.
		/// </summary>
		public GeneralWisp(Vector3 position, Transform target, Action onFinish, GameObject prefab, float positionInMatch, bool uiCam = false, float additionalTime = 0f) {
			T = Pooling.Instantiate(prefab, uiCam ? MonoSingleton<UI>.Inst.hudHolder : null, position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null, null);
			PositionInMatch = positionInMatch;
			AudioController.Play("Ability_Spawn");
			MonoSingleton<Effects>.Inst.AllActiveWisps.Add(this);
			OnFinish = onFinish;
			Target = target;
			AdditionalTime = additionalTime;
		}
		/// <summary>
		/// Variant whose arrival changes the given tile; if any step throws, the error is logged
		/// and the spawned object is removed with Object.Destroy instead of going back to the pool.
		/// </summary>
		public GeneralWisp(Vector3 position, Transform target, Tile tile, GameObject spawnOnFinish, GameObject prefab, float positionInMatch, bool uiCam = false, float additionalTime = 0f) {
			try {
				T = Pooling.Instantiate(prefab, uiCam ? MonoSingleton<UI>.Inst.hudHolder : null, position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null, null);
				PositionInMatch = positionInMatch;
				AudioController.Play("Ability_Spawn");
				MonoSingleton<Effects>.Inst.AllActiveWisps.Add(this);
				SpawnOnFinish = spawnOnFinish;
				Target = target;
				AdditionalTime = additionalTime;
				this.tile = tile;
			} catch {
				Debug.LogError("Wisp generation fail, deleting wisp");
				if (T) {
					UnityEngine.Object.Destroy(T.gameObject);
				}
			}
		}
		public void FloatToTarget() {
			Vector3 origin = T.position;
			Vector3 exitPoint = origin + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, 1f)).normalized * UnityEngine.Random.Range(MonoSingleton<Effects>.Inst.minChargeFloatDist, MonoSingleton<Effects>.Inst.maxChargeFloatDist);
			// Same duration formula as ChargeWisp but with the general range, plus AdditionalTime;
			// there is no speed multiplier, so the wisp only arrives when the curve itself reaches
			// 1.
			float time = MonoSingleton<Effects>.Inst.minGeneralWispFloatTime + (MonoSingleton<Effects>.Inst.maxGeneralWispFloatTime - MonoSingleton<Effects>.Inst.minGeneralWispFloatTime) * PositionInMatch + MonoSingleton<Effects>.Inst.wispTrailTime + AdditionalTime;
			if (MonoSingleton<Board>.Inst.BonusesSpawned) {
				// When bonuses are spawned the flight is sped up: a 1.0 second time with a
				// multiplier of 2 becomes 0.5 seconds.
				time /= MonoSingleton<Board>.Inst.bonusBlockSpeedMultiplier;
			}
			MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(time, delegate (float f) {
				T.position = Vector3.Lerp(origin, Vector3.Lerp(exitPoint, Target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), MonoSingleton<Effects>.Inst.chargeSpeedOverTime.Evaluate(f)), MonoSingleton<Effects>.Inst.chargeSpeedOverTime.Evaluate(f));
			}, delegate {
				if (this.OnFinish != null) {
					this.OnFinish();
				}
				// Uses the tile passed to the constructor, not tileCache; the current block, if
				// any, gets SpawnOnFinish as its SpawnOnRemove before the block is disconnected.
				if (this.SpawnOnFinish != null) {
					if (this.tile.CurrentBlock) {
						this.tile.CurrentBlock.SpawnOnRemove = ((this.SpawnOnFinish != null) ? this.SpawnOnFinish : MonoSingleton<Board>.Inst.bombBlock);
					}
					this.tile.DisconnectBlock(false);
				}
				if (MonoSingleton<AudioParameters>.Inst.abilitySoundResetTime < Time.time - MonoSingleton<Effects>.Inst.matchSoundLastPlayTime) {
					AudioController.GetAudioItem("Ability_Impact")._lastChosen = -1;
				}
				AudioController.Play("Ability_Impact");
				MonoSingleton<Effects>.Inst.matchSoundLastPlayTime = Time.time;
				// Each trigger sits in its own empty catch so a missing child or Animator does not
				// stop the sound already played or the trail hold that follows.
				try {
					T.GetChild(0).GetComponent<Animator>().SetTrigger("Despawn");
				} catch {}
				try {
					T.GetChild(0).GetComponent<Animator>().SetTrigger("Off");
				} catch {}
				MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(MonoSingleton<Effects>.Inst.wispTrailTime, delegate (float f) {
					T.position = Target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth);
				}, delegate {
					CallOnDestroy();
					Pooling.Destroy(T.gameObject);
				}, false));
			}, false));
		}
	}
	public class DamageWisp : Effects.Wisp
	{
		public int CurrentMatchSize
		{
			get;
			private set;
		}
		public int Damage
		{
			get;
			private set;
		}
		public CharacterSide Side
		{
			get;
			private set;
		}
		/// <summary>
		/// Side defaults to Enemy; the wisp is listed in AttackQueue.CurrentDamageWisps as well as
		/// AllActiveWisps so attack code can find pending damage.
		/// </summary>
		public DamageWisp(Vector3 position, int damage, float positionInMatch, int currentMatchSize, CharacterSide side = CharacterSide.Enemy) {
			T = Pooling.Instantiate(MonoSingleton<Effects>.Inst.damageWispPrefab, position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null);
			Damage = damage;
			Side = side;
			PositionInMatch = positionInMatch;
			Trail = T.GetComponent<TrailRenderer>();
			Trail.time = MonoSingleton<Effects>.Inst.wispTrailTime;
			CurrentMatchSize = currentMatchSize;
			AttackQueue.CurrentDamageWisps.Add(this);
			MonoSingleton<Effects>.Inst.AllActiveWisps.Add(this);
		}
		public void FloatToCharacter() {
			// Counted as attacking as soon as it starts to fly.
			AttackQueue.AttackingDamageWisps++;
			Vector3 origin = T.position;
			Transform target = Enemy.Character.locatorBarChargeEffect;
			float time = MonoSingleton<Effects>.Inst.minDamageFloatTime + (MonoSingleton<Effects>.Inst.maxDamageFloatTime - MonoSingleton<Effects>.Inst.minDamageFloatTime) * PositionInMatch + MonoSingleton<Effects>.Inst.wispTrailTime;
			// Player-side wisps aim at the player's locator and use the fixed
			// playerDamageFloatTime, ignoring PositionInMatch and the trail time.
			if (this.Side == CharacterSide.Player) {
				target = Player.Character.locatorBarChargeEffect;
				time = MonoSingleton<Effects>.Inst.playerDamageFloatTime;
			}
			Vector3 exitPoint = origin + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, 1f)).normalized * UnityEngine.Random.Range(MonoSingleton<Effects>.Inst.minDamageFloatDist, MonoSingleton<Effects>.Inst.maxDamageFloatDist);
			float speedMultiplier = (MonoSingleton<Game>.Inst.blockMovementTime + MonoSingleton<Effects>.Inst.wispTrailTime) / MonoSingleton<Game>.Inst.blockMovementTime;
			MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(time, delegate (float f) {
				T.position = Vector3.Lerp(origin, Vector3.Lerp(exitPoint, target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), MonoSingleton<Effects>.Inst.damageSpeedOverTime.Evaluate(f) * speedMultiplier), MonoSingleton<Effects>.Inst.damageSpeedOverTime.Evaluate(f) * speedMultiplier);
			}, delegate {
				// Damage is applied only on arrival; a Side other than Player or Enemy hits no
				// one.
				switch (this.Side) {
				case CharacterSide.Player:
					MonoSingleton<Player>.Inst.Hit(this.Damage);
					break;
				case CharacterSide.Enemy:
					MonoSingleton<Enemy>.Inst.Hit(this.Damage, false, false);
					break;
				}
				// Holds on the target for the trail's duration before unregistering and pooling,
				// as in the other wisp types.
				MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(Trail.time, delegate (float f) {
					T.position = target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth);
				}, delegate {
					CallOnDestroy();
					Pooling.Destroy(T.gameObject);
				}, false));
			}, false));
		}
	}
	public class TrapWisp : Effects.Wisp
	{
		public Tile TrapTile
		{
			get;
			private set;
		}
		public Element Element
		{
			get;
			private set;
		}
		public Action<Tile> TrapTrigger
		{
			get;
			private set;
		}
		/// <summary>
		/// Spawns the enemy's matchChunk prefab with a trail and registers only in AllActiveWisps,
		/// not in the AttackQueue lists.
		/// </summary>
		public TrapWisp(Vector3 position, Tile trapTile, Action<Tile> trapTrigger) {
			this.T = Pooling.Instantiate(MonoSingleton<Enemy>.Inst.matchChunk, position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), null);
			TrapTile = trapTile;
			TrapTrigger = trapTrigger;
			Trail = this.T.GetComponent<TrailRenderer>();
			Trail.time = MonoSingleton<Effects>.Inst.wispTrailTime;
			MonoSingleton<Effects>.Inst.AllActiveWisps.Add(this);
		}
		public void FloatToTile() {
			Vector3 origin = T.position;
			Transform target = TrapTile.RT;
			// The y range 0 to -1 puts the exit point level with or below the origin, the opposite
			// bend from the other wisps.
			Vector3 exitPoint = origin + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0f, -1f)).normalized * UnityEngine.Random.Range(MonoSingleton<Effects>.Inst.minDamageFloatDist, MonoSingleton<Effects>.Inst.maxDamageFloatDist);
			float speedMultiplier = (MonoSingleton<Game>.Inst.blockMovementTime + MonoSingleton<Effects>.Inst.wispTrailTime) / MonoSingleton<Game>.Inst.blockMovementTime;
			// Fixed duration of trapWispTime plus the trail time, independent of any position in a
			// match.
			MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(MonoSingleton<Effects>.Inst.trapWispTime + MonoSingleton<Effects>.Inst.wispTrailTime, delegate (float f) {
				T.position = Vector3.Lerp(origin, Vector3.Lerp(exitPoint, target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth), MonoSingleton<Effects>.Inst.damageSpeedOverTime.Evaluate(f) * speedMultiplier), MonoSingleton<Effects>.Inst.damageSpeedOverTime.Evaluate(f) * speedMultiplier);
			}, delegate {
				// The trigger callback receives the trap tile when the wisp arrives and must not
				// be null, or the arrival callback throws before the wisp is cleaned up.
				this.TrapTrigger(this.TrapTile);
				MonoSingleton<Effects>.Inst.StartCoroutine(ZennoNix.TimerLoop(Trail.time, delegate (float f) {
					T.position = target.position.SetZ(MonoSingleton<Effects>.Inst.effectsDepth);
				}, delegate {
					CallOnDestroy();
					Pooling.Destroy(T.gameObject);
				}, false));
			}, false));
		}
	}
}

/*
 * Holds the current opponent's combat state in static properties on a singleton: health clamped to
 * its maximum, attack power, stun turns, pending damage and heal matches, and a damage multiplier
 * with its countdown. Init clears the per-level counters, and SpawnEnemy then picks the next
 * variant from the current combat segment, spawns its character and resets health, turn and
 * display state. Hit scales incoming damage, updates the pip or bar display and effects, and calls
 * Kill at zero health. Kill either spawns the segment's next enemy after a delay or ends the game.
 * Heal waits for the board to settle before restoring a capped amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CustomUtils;

public class Enemy : MonoSingleton<Enemy>
{
    public ProgressBar healthBar;
    public AnimationCurve healthMovementCurve;
    public int trapPower;
    public float hitAnimMinInterval;
    public int hitSizeWeaponPowerDivisor;
    public GameObject matchChunk;
    public GameObject enemyFogPrefab;

    [Header("Debug Variables (Leave empty to read from CSV)")]
    public GameObject debugCharacter;

    /// <summary>
    /// Static, so every reader of Health shares one value; the setter clamps to 0..MaxHealth and
    /// pushes the number to the health text, so MaxHealth must be set before Health.
    /// </summary>
    private static int health;
    public static int Health
    {
        get { return health; }
        set
        {
            health = Mathf.Clamp(value, 0, MaxHealth);
            UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.EnemyHealth, health.ToString());
        }
    }
    public static int MaxHealth { get; set; }
    /// <summary>
    /// For example, 15 of 20 gives 0.75; Hit uses this against 0.25 to switch the low-health
    /// lighting.
    /// </summary>
    public static float HealthPct { get { return (float)Health / (float)MaxHealth; } }
    public static int Power { get; private set; }
    /// <summary>
    /// Read from the current character's variant, so Character must be set; a value of 0 or less
    /// means this enemy never sets traps and TrapAttack falls back to a plain attack.
    /// </summary>
    public static int TurnsBetweenTrap { get { return ((EnemyVariant)Character.Variant).trapTurnInterval; } }
    public static int StunnedTurnsLeft { get; set; }
    public static int PendingDamage { get; set; }
    public static int PendingHealMatches { get; set; }
    public static float DamageMultiplier { get; set; }
    public static int TurnsTilDamageMultiplerReset { get; set; }

    public static UINumberPopup.HitClass PendingHitClass { get; set; }
    public static string PendingHitAnim { get; set; }
    public static UINumberPopup _hitNumUI;
    /// <summary>
    /// Created lazily from the pool the first time it is read, and again whenever the held popup
    /// has been destroyed, since the Unity object test then fails.
    /// </summary>
    public static UINumberPopup HitNumUI
    {
        get
        {
            if (!_hitNumUI) _hitNumUI = Pooling.Instantiate(UI.Inst.hitDamagePrefab, UI.Inst.blockScoreHolder, UI.Inst.enemyDamageHolder.position).GetComponent<UINumberPopup>();
            return _hitNumUI;
        }
    }
    public static GameObject CharacterPrefab { get; set; }
    public static Character _character;
    public static Character Character
    {
        get { return _character; }
        // Reads the new character's variant name for the label, so assigning null would throw
        // here.
        set
        {
            _character = value;
            UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.EnemyName, _character.Variant.name);
        }
    }
    public static bool SpecialAttacking { get; set; }
    public static bool MultiStageSpecialAttacking { get; set; }
    public static int EnemyNum { get; set; }
    public static Animator FogAnim { get; set; }

    /// <summary>
    /// Guards Hit and Kill so a dead enemy takes no further damage and dies only once; SpawnEnemy
    /// clears it.
    /// </summary>
    private bool isDead;
    /// <summary>
    /// Time of the last small hit animation, used by Hit to throttle repeats.
    /// </summary>
    private float lastHitAnimTime;
    /// <summary>
    /// Kept so a heal that arrives while the previous effect is still active does not spawn a
    /// second one.
    /// </summary>
    private GameObject healEffect;

    /// <summary>
    /// Resets state carried from a previous level: restarts enemy numbering, returns any existing
    /// character to the pool and clears the guard multiplier.
    /// </summary>
    public void Init()
    {
        EnemyNum = 0;
        if (Character)
        {
            Pooling.Destroy(Character.gameObject);
        }
        if (EnemyIconField.KillAnims != null)
        {
            for (int i = 0; i < EnemyIconField.KillAnims.Count; i++)
            {
                EnemyIconField.KillAnims[i].enabled = true;
                // Replays the "Off" state from its start on layer 1 of each kill icon.
                EnemyIconField.KillAnims[i].Play("Off", 1, 0);
            }
        }
        DamageMultiplier = 1f;
        TurnsTilDamageMultiplerReset = 0;
    }

    public void SpawnEnemy(EnemyVariant variant, bool debugIncrementEvo = false, bool animateIn = false, bool spawnFog = true)
    {
        Character = CharacterManager.Inst.SpawnEnemyCharacter(variant, StageSide.Char_Middleground, CharacterSide.Enemy, debugIncrementEvo, spawnFog);

        CharacterManager.Inst.SpawnEnemyAbilityBar();

        Power = variant.attackPower;
        // The chained assignment sets MaxHealth first, so the Health setter clamps against the new
        // maximum; a variant with health 30 gives 30 of 30.
        Health = MaxHealth = variant.health;
        ResetHealthBar();
        isDead = false;
        // A stun or guard on the fallen enemy ends with it.
        StunnedTurnsLeft = 0;
        DamageMultiplier = 1f;
        TurnsTilDamageMultiplerReset = 0;
        Character.lightingAnim.SetFloat("Health", 1);
        Character.lightingAnim.SetBool("LowHealth", false);

        if (animateIn)
            Character.characterAnim.SetTrigger("In");

        // A trap interval of 0 or less marks the orb inactive and shows the counter's "Inactive"
        // state.
        Game.TurnsTilTrap = variant.trapTurnInterval;
        Game.OrbInactive = variant.trapTurnInterval <= 0;
        if (Game.OrbInactive)
            UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TurnCounter, "Inactive");
        else
            UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.TurnCounter, "Normal");

        // In RapidReady mode, match checking and the queue clear are not scheduled here.
        if (Game.Inst.attackMode != AttackMode.RapidReady)
            Game.Inst.StartCoroutine(EdUtils.Delay(Board.Inst.darkenatorOutDelay, () =>
            {
                Game.ReadyForMatchCheck = true;
                AttackQueue.Inst.ClearQueue();
            }));
        CharacterManager.Inst.UpdateEnemyFrame(variant);
    }

    /// <summary>
    /// Uses EnemyNum as an index into the segment's enemy list and post-increments it, so each call
    /// advances one enemy; with three codes the calls spawn indices 0, 1 and 2, leaving EnemyNum at
    /// 3 for Kill to compare.
    /// </summary>
    public void SpawnEnemy(bool debugIncrementEvo = false, bool animateIn = false)
    {
        if (((CombatSegment)Levels.Inst.CurrentSegment).enemyCodes.Length > 0)
        {
            SpawnEnemy(CharacterManager.EnemyLookup[((CombatSegment)Levels.Inst.CurrentSegment).enemyCodes[EnemyNum++]], debugIncrementEvo, animateIn);
        }
        else
        {
            SpawnEnemy(CharacterManager.EnemyLookup[((CombatSegment)Levels.Inst.CurrentSegment).enemyCode], debugIncrementEvo, animateIn);
        }
        UiHookup<ImageField.DataField, UnityEngine.UI.Image, Sprite>.UpdateUiElement(ImageField.DataField.EnemyIcon, ((EnemyVariant)Character.Variant).Icon);
    }

    /// <summary>
    /// Uses pips when MaxHealth fits the pip array and a progress bar otherwise. With five pips and
    /// MaxHealth 3, pips 0 to 2 are shown and played "On" while 3 and 4 are hidden; with MaxHealth
    /// 8 the segment bar is switched off and the bar gets max 8.
    /// </summary>
    public void ResetHealthBar()
    {
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.EnemyHealthSegmentBar, MaxHealth <= UI.Inst.enemyHealthPips.Length);
        if (MaxHealth <= UI.Inst.enemyHealthPips.Length)
        {
            for (int i = 0; i < UI.Inst.enemyHealthPips.Length; i++)
            {
                UI.Inst.enemyHealthPips[i].gameObject.SetActive(i < MaxHealth);
                if (i < MaxHealth)
                    UI.Inst.enemyHealthPips[i].Play("On", 0, 0);
            }
        }
        else
        {
            healthBar.SetMaxValue(MaxHealth, true);
            healthBar.SetValue(Health);
        }
    }

    public void EnemyDefeated()
    {
        Pooling.Destroy(Character.gameObject);
        UI.Inst.InterimScreen();
    }

    public void Attack()
    {
        Character.characterAnim.SetTrigger(Character.enemyAltAttack ? "Attack_Alt" : "Attack");
        FogAnim.SetTrigger("Attack");
    }

    /// <summary>
    /// The trap animation is used only when the variant has a trap interval and no multi-stage
    /// special is in progress. Match checking is enabled at once, while the full darkening waits
    /// for the delay.
    /// </summary>
    public void TrapAttack()
    {
        if (TurnsBetweenTrap > 0 && !MultiStageSpecialAttacking)
        {
            Character.characterAnim.SetTrigger("Ability1");
            Game.Inst.StartCoroutine(EdUtils.Delay(Board.Inst.darkenatorOutDelay, () => Board.Inst.SetDarken(DarkenatorType.Full)));
            Game.ReadyForMatchCheck = true;
        }
        else
        {
            Attack();
        }
    }

    /// <summary>
    /// Does nothing once health has reached zero. Both hit popups restart their running totals so
    /// the special's numbers are counted apart from earlier hits.
    /// </summary>
    public void SpecialAttack()
    {
        if(Health > 0)
        {
            SpecialAttacking = true;
            VOHandler.Inst.EnemySpecialAttack();
            HitNumUI.ResetCurrentValue();
            Player.HitNumUI.ResetCurrentValue();
            UI.Inst.enemyAbilityBar.Reset(true, true);
            // The ability is looked up by the character's ability code and triggered on the
            // character.
            Abilities.AbilityLookup[Character.abilityCode].Trigger(Character);
            Character.AbilityStart();
            UpsightJalrovex.LevelSuperAttackUsed(Game.CurrentMapNode.LevelNumber, UpsightJalrovex.SpecialAttackUser.Enemy);
        }    
    }

    /// <summary>
    /// Coroutine; the heal is applied only after wisps have finished and the blocks have settled,
    /// then PendingHealMatches is cleared.
    /// </summary>
    public IEnumerator Heal(int matches)
    {
        // Waits while wisps are still flying or the blocks have not settled before applying the
        // heal.
        while (Effects.Inst.AllActiveWisps.Count > 0 || !Game.BlocksSettled)
            yield return null;

        float maxHeal = MaxHealth * Game.Inst.healPercentageCap;
        float heal = matches * MaxHealth * Game.Inst.healPercentage;
        // The smallest of three limits wins. With MaxHealth 40, healPercentageCap 0.25, 3 matches,
        // healPercentage 0.05 and healCap 8, the limits are 10, 6 and 8, so the heal is 6.
        heal = Mathf.Min(maxHeal, heal, ((EnemyVariant)Character.Variant).healCap);
        // Fractions round up, so 5.2 heals 6.
        int amount = Mathf.CeilToInt(heal);
        int prevHealth = Health;
        // The setter clamps at MaxHealth, so the pip loop below covers only health actually
        // gained: at 38 of 40, a heal of 6 lights pips 38 and 39.
        Health += amount;
        if (MaxHealth <= UI.Inst.enemyHealthPips.Length)
        {
            for (int i = prevHealth; i < Health; i++)
            {
                UI.Inst.enemyHealthPips[i].SetTrigger("Heal");
            }
        }
        else
        {
            healthBar.SetValue(Health);
        }
        HitNumUI.AddDamage(amount, UINumberPopup.HitClass.Heal, Element.Empty);
        // A new effect, lighting trigger and sound play only when no heal effect is held or the
        // held one has been deactivated.
        if (!healEffect || !healEffect.activeSelf)
        {
            healEffect = Pooling.Instantiate(Effects.Inst.healEffectPrefab, CharacterManager.Inst.enemySpawnLocators[0]).gameObject;
            Character.lightingAnim.SetTrigger("Heal");
            AudioController.Play("Heal");
        }
        PendingHealMatches = 0;
    }

    /// <summary>
    /// Applies one hit: scales the damage, lowers health, updates the display, spawns an
    /// element-dependent effect, then either kills the enemy or plays hit feedback.
    /// </summary>
    public void Hit(int damage, bool hitAnimInterrupt = true, bool killOverride = false)
    {
        if (isDead) return;
        // While guard turns remain, the character's ability is read as a guard ability and its
        // block effect is spawned at the ability locator.
        if (TurnsTilDamageMultiplerReset > 0)
            Character.GuardEffectInstance = Pooling.Instantiate(((GuardAbility)Character.Ability).blockEffectPrefab, CharacterManager.Inst.rightAbilityLocator, Character.locatorAbilityCast.position).GetComponentInChildren<AbilityEffect>();
        // The cast truncates, so 7 damage at multiplier 0.5 becomes 3.
        damage = (int)(damage * DamageMultiplier);
        int prevHealth = Health;
        Health -= damage;
        if (MaxHealth <= UI.Inst.enemyHealthPips.Length)
        {
            // Turns pips off from the old top down to the new health: going from 5 to 3 turns off
            // pips 4 and 3.
            for (int i = prevHealth - 1; i >= Health; i--)
            {
                UI.Inst.enemyHealthPips[i].SetTrigger("Off");
            }
        }
        else
        {
            healthBar.SetValue(Health);
        }
        // The effect depends on the player's element against this enemy's element: a block effect
        // when weak, a hit effect when strong, otherwise the weapon's own hit effect.
        if (JalrovexUtils.Properties(Player.Character.element).weakAgainst.Contains(Character.element))
        {
            Pooling.Instantiate(JalrovexUtils.Properties(Player.Character.element).blockPrefab, Character.locatorBarChargeEffect.position.SetZ(Effects.Inst.effectsDepth));
        }
        else if (JalrovexUtils.Properties(Player.Character.element).strongAgainst.Contains(Character.element))
        {
            Pooling.Instantiate(JalrovexUtils.Properties(Player.Character.element).hitPrefab, Character.locatorBarChargeEffect.position.SetZ(Effects.Inst.effectsDepth));
        }
        else
        {
            Pooling.Instantiate(Player.Character.weaponHitEffect, Character.locatorBarChargeEffect.position);
        }
        UI.Inst.ShowHitPopup();
        // Any hit cancels an ability that is spread over several turns.
        if (MultiStageSpecialAttacking)
            Character.Ability.CancelMultiTurn();
        if (Health <= 0)
        {
            Kill();
            Game.Inst.StopTimers();
        }
        else
        {
            // The stun pose's health value is updated only while the enemy is stunned.
            Character.lightingAnim.SetBool("LowHealth", HealthPct <= 0.25f);
            if(StunnedTurnsLeft > 0)
            {
                Character.characterAnim.SetFloat("Health", HealthPct);
            }
            // The small hit animation plays when the minimum interval has passed or when an
            // interrupt is requested, which is the default.
            if (Time.time - lastHitAnimTime > hitAnimMinInterval || hitAnimInterrupt)
            {
                Character.characterAnim.SetTrigger("Hit_Small");
                lastHitAnimTime = Time.time;
            }
        }
        Character.lightingAnim.SetTrigger("Hit");
        // Damage is added as a negative amount so the popup shows it as a loss, tagged with the
        // pending hit class.
        HitNumUI.AddDamage(-damage, PendingHitClass, Player.Character.element);
        // During the special attack state, each hit queues an enemy attack and advances the turn.
        if (Game.State == GameState.SpecialAttack)
        {
            AttackQueue.Inst.EnqueueAttack(new EnemyAttack());
            Game.Turn += 1;
        }
    }

    /// <summary>
    /// Applies the stored PendingDamage and then clears it, so a second call does not apply it
    /// again.
    /// </summary>
    public void Hit(bool killOverride = false)
    {
        Hit(PendingDamage, killOverride: killOverride);
        PendingDamage = 0;
    }

    public void Kill()
    {
        if (isDead) return;
        VOHandler.Inst.CombatKill();
        Character.characterAnim.SetTrigger("Dead");
        FogAnim.SetTrigger("Off");
        // The player's victory animation starts halfway through the end-of-round delay.
        Game.Inst.StartCoroutine(EdUtils.Delay(UI.Inst.EorDelay/2f, () => Player.Character.characterAnim.SetTrigger("Victory")));
        UI.Inst.enemyAbilityBar.Empty();
        UI.Inst.enemyAbilityBar.anim.SetBool("On", false);
        isDead = true;
        // EnemyNum counts enemies already spawned, so a smaller value means the segment has more
        // to fight. The queue is stopped without ending the level, and after the full delay the
        // next enemy replaces this one.
        if (EnemyNum < ((CombatSegment)Levels.Inst.CurrentSegment).enemyCodes.Length)
        {
            AttackQueue.Inst.StopAttackQueue(false);
            Game.Inst.StartCoroutine(EdUtils.Delay(UI.Inst.EorDelay, () =>
            {
                Pooling.Destroy(Character.gameObject);
                SpawnEnemy();
                // SpawnEnemy is called without animateIn, so the entry animation is triggered
                // here.
                Character.characterAnim.SetTrigger("In");
                Board.Inst.SetDarken(DarkenatorType.Board);
                Game.Inst.SelectionReady();
            }));
        }
        else
        {
            // With no enemies left, the queue stops for good, the game is over and the level-end
            // bonus runs.
            AttackQueue.Inst.StopAttackQueue(true);
            Game.State = GameState.GameOver;
            Board.Inst.LevelEndBonus();
        }
    }
}

/*
 * Holds the player's side of combat, mostly in static state: health clamped to MaxHealth and
 * mirrored to a UI text field, pending heal matches and damage, a damage multiplier with a turn
 * counter, and the active ally character. The instance methods drive the visuals. When MaxHealth
 * fits within the UI pip array, health shows as pips; otherwise it shows on the progress bar. Heal
 * waits on the board, computes a capped amount and hands it to HealAmount. Hit scales damage,
 * updates the display and effects, and on death either ends the round or swaps in the next ally
 * after a delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using WelvivoDebug;
using CustomUtils;

public class Player : MonoSingleton<Player> 
{

	public int initialHealth;
	public ProgressBar healthBar;
	public AnimationCurve healthMovementCurve;
	public GameObject[] characters;

    /// <summary>
    /// Writing this field directly skips the clamp and the UI text update that the Health setter
    /// performs.
    /// </summary>
    public static int health;
	public static int Health
	{
        get { return health; }
		set 
		{   
            // The clamp uses MaxHealth as it is at set time, so MaxHealth must be set first. With
            // MaxHealth 10, Health = 13 stores 10, and Health -= 15 from 10 stores 0.
            health = Mathf.Clamp(value, 0, MaxHealth);
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PlayerHealth, health.ToString()); 
		}
	}

    public static int MaxHealth { get; set; }
	
	/// <summary>
	/// Both operands are cast to float to avoid integer division. If MaxHealth is 0, Health is
	/// clamped to 0 as well, and this gives NaN.
	/// </summary>
	public static float HealthPct { get { return (float)Health/(float)MaxHealth; } }

	public static int PendingHealMatches { get; set; }
	public static int PendingDamage { get; set; }

	public static float DamageMultiplier { get; set; }
	public static int TurnsTilDamageMultiplerReset { get; set; }

	public static UINumberPopup.HitClass PendingHitClass { get; set; }

	public static Character CurrentAbilityCharacter { get; set; }

	public static Character _character;
	public static Character Character 
	{ 
		set {
			_character = value;
            // The assigned value must not be null, because its Variant name is read right away for
            // the ally name field.
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Ally1_Name, _character.Variant.name);
		}
		get { return _character; }
	}
	public static GameObject CharacterPrefab { get; set; }

    public static int StunnedTurnsLeft { get; set; }

	public static bool FinalAttack { get; set; }

	public static UINumberPopup _hitNumUI;
	public static UINumberPopup HitNumUI { 
		get 
		{ 
			// Unity's bool conversion on objects is false for a destroyed object too, so the popup
			// is respawned under blockScoreHolder after its pooled instance goes away.
			if(!_hitNumUI)
			{
				_hitNumUI = Pooling.Instantiate( MonoSingleton<UI>.Inst.hitDamagePrefab, MonoSingleton<UI>.Inst.blockScoreHolder, MonoSingleton<UI>.Inst.playerDamageHolder.position).GetComponent<UINumberPopup>();
			}
			return _hitNumUI; 
		}
	}

    public static int AbilityLevel 
    {
        get 
        {
            // Returns 1 once the ally's current level reaches abilityLevelUpLevel: with a
            // threshold of 5, level 5 gives 1 and level 4 gives 0. Character.Variant must be an
            // AllyVariant for the cast.
            if(((AllyVariant)Character.Variant).CurrentLevelNum >= MonoSingleton<CharacterManager>.Inst.abilityLevelUpLevel)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }

	public void Init()
	{
		// Starts from ally 0, shows the health bar at full normalized value, and sets a neutral
		// multiplier of 1 with no guard turns left.
		CharacterManager.Inst.AllyNum = 0;
        UiHookup<BarField.DataField, RectTransform, float>.UpdateUiElement(BarField.DataField.PlayerHealth, 1);
		
		DamageMultiplier = 1;
		TurnsTilDamageMultiplerReset = 0;
	}

	public void ResetHealthBar(bool animate = true) 
	{
        // Pip mode and the segment bar switch use the same test: MaxHealth no larger than the pip
        // count.
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.PlayerHealthSegmentBar, (MaxHealth <= UI.Inst.playerHealthPips.Length));

        if (MaxHealth <= MonoSingleton<UI>.Inst.playerHealthPips.Length)
		{
			for (int pip = 0; pip < MonoSingleton<UI>.Inst.playerHealthPips.Length; pip++)
			{
				// Shows only the first MaxHealth pips and plays "On" on each of them. With 8 pips
				// and MaxHealth 5, pips 0 to 4 show and pips 5 to 7 hide.
				MonoSingleton<UI>.Inst.playerHealthPips [pip].gameObject.SetActive(pip < MaxHealth);
				if (pip < Player.MaxHealth) 
				{
					MonoSingleton<UI>.Inst.playerHealthPips [pip].Play ("On");
				}
			}
		}
		else
		{
			healthBar.SetMaxValue(Player.MaxHealth);
			healthBar.SetValue(Player.Health, !animate);
		}
	}

	public void SpecialAttack(Character character)
	{
		// The state is set before the segment switch, so any other segment type is left in
		// SpecialAttack with only the analytics call made.
		Game.State = GameState.SpecialAttack;

        switch (Levels.Inst.CurrentSegment.type)
        {
            case LevelSegment.Type.Combat:
                Board.Inst.SetDarken(DarkenatorType.Board, true);
                // Both hit popups are reset before the ability fires, so its numbers count from
                // zero. CurrentAbilityCharacter is stored before the lookup by abilityCode.
                Player.HitNumUI.ResetCurrentValue();
                Enemy.HitNumUI.ResetCurrentValue();
                CurrentAbilityCharacter = character;
                Abilities.AbilityLookup[CurrentAbilityCharacter.abilityCode].Trigger(CurrentAbilityCharacter);
                character.AbilityStart();
                break;
            case LevelSegment.Type.Exploration:
                Board.Inst.SetDarken(DarkenatorType.Board, true);
                ((ExplorationSegment)Levels.Inst.CurrentSegment).PassObstacle();
                Board.Inst.SetDarken(DarkenatorType.Board, false);
                Game.State = GameState.WaitingForInput;
                break;
        }

        UpsightJalrovex.LevelSuperAttackUsed(Game.CurrentMapNode.LevelNumber, UpsightJalrovex.SpecialAttackUser.Player);
	}

	public void SpecialFill(Character character)
	{
		// The element's enum value, cast to float, selects the fill variant in the lighting
		// animator.
		character.lightingAnim.SetFloat("FillType", (float)character.element);
		character.lightingAnim.SetTrigger("AbilityFill");
	}

	public IEnumerator Heal(int matches)
	{
		// Waits only while wisps are active and blocks are unsettled, so it stops as soon as
		// either the wisps run out or the blocks settle.
		while(Effects.Inst.AllActiveWisps.Count > 0 && Game.BlocksSettled == false )
		{
			yield return null;
		}

		// Heals the smallest of three limits. With MaxHealth 20, cap percentage 0.5, 3 matches,
		// heal percentage 0.1 and a hard cap of 8: the cap is 10, the raw heal is 6, so 6 is
		// healed.
		float healCap = MaxHealth * MonoSingleton<Game>.Inst.healPercentageCap;
		float rawHeal = matches * Player.MaxHealth * MonoSingleton<Game>.Inst.healPercentage;
		float cappedHeal = Mathf.Min(healCap, rawHeal, MonoSingleton<Game>.Inst.healHardCap);

		// Rounds up, so a capped heal of 5.2 becomes 6 and any positive heal is at least 1.
		int amount = Mathf.CeilToInt(cappedHeal);

		HealAmount(amount);
	}

	public void HealAmount(int amount)
	{
		int preHealth = Player.Health;
		Health += amount;
		if(MaxHealth <= MonoSingleton<UI>.Inst.playerHealthPips.Length)
		{
			// Triggers "Heal" on each newly filled pip, from the old health up to the new one.
			// From 3 to 5 that is pips 3 and 4. The clamp keeps the index below MaxHealth.
			for (int i = preHealth; i < Health; i ++)
			{
				MonoSingleton<UI>.Inst.playerHealthPips[i].SetTrigger("Heal");
			}
		}
		else 
		{
			healthBar.SetValue(Player.Health);
		}
		
		Player.HitNumUI.AddDamage(amount, UINumberPopup.HitClass.Heal, Element.Empty);

		// Spawns a new effect only when none exists or the last one is inactive, so repeated heals
		// do not stack effects.
		if(!healEffect || !healEffect.activeSelf)
		{
			healEffect = Pooling.Instantiate( MonoSingleton<Effects>.Inst.healEffectPrefab, MonoSingleton<CharacterManager>.Inst.playerSpawnLocators[0] ).gameObject;
			Character.lightingAnim.SetTrigger("Heal");
			AudioController.Play("Heal");
		}

		// Clears the pending matches on every heal, including direct HealAmount calls.
		PendingHealMatches = 0;
    }
	 
	private GameObject healEffect;
	public void Hit(int damage)
	{
		// The floor of 1 is applied before the multiplier. The int cast then truncates, so 3 × 0.5
		// = 1.5 becomes 1 and 1 × 0.5 becomes 0.
		damage = Mathf.Max(damage, 1);

		UI.Inst.enemyAbilityBar.ReadyAttack = false;

        if (NUF.Inst.ContinueTutorialOnNextTurn && NUF.Inst.ContinueTutorialOnPlayerHit)
        {
            NUF.Inst.ContinueTutorial();
        }

		if(TurnsTilDamageMultiplerReset > 0)
		{
			// While guard turns remain, the ally's Ability must be a GuardAbility for this cast.
			Character.GuardEffectInstance = Pooling.Instantiate(((GuardAbility)Character.Ability).blockEffectPrefab, CharacterManager.Inst.leftAbilityLocator, Character.locatorAbilityCast.position).GetComponentInChildren<AbilityEffect>();
		}

		damage = (int)(damage * DamageMultiplier);

		int preHealth = Player.Health;
		Health -= damage;
		if(MaxHealth <= UI.Inst.playerHealthPips.Length)
		{
			// Turns off pips from the old health down to the new one. Going from 5 to 2 turns off
			// pips 4, 3 and 2.
			for (int i = preHealth-1; i >= Player.Health ; i--)
			{
				MonoSingleton<UI>.Inst.playerHealthPips[i].SetTrigger("Off");
			}
		}
		else 
		{
			healthBar.SetValue(Player.Health);
		}


		MonoSingleton<UI>.Inst.ShowHitPopup();

        // The effect depends on how the enemy's element relates to the player's. A weak match uses
        // the block prefab and a strong match uses the hit prefab, both at effects depth. Anything
        // else uses the plain weapon hit.
        if (JalrovexUtils.Properties(Enemy.Character.element).weakAgainst.Contains(Character.element))
		{
			Pooling.Instantiate( JalrovexUtils.Properties(Enemy.Character.element).blockPrefab, Character.locatorBarChargeEffect.position.SetZ(Effects.Inst.effectsDepth), Quaternion.Euler(0,180,0));
		}
        else if (JalrovexUtils.Properties(Enemy.Character.element).strongAgainst.Contains(Character.element) )
        {
            Pooling.Instantiate(JalrovexUtils.Properties(Enemy.Character.element).hitPrefab, Character.locatorBarChargeEffect.position.SetZ(Effects.Inst.effectsDepth), Quaternion.Euler(0, 180, 0));
        }
        else 
        {
            Pooling.Instantiate(Enemy.Character.weaponHitEffect, Character.locatorBarChargeEffect.position, Quaternion.Euler(0, 180, 0));
        }

        if(Health <= 0)
		{
			// On death, the board is darkened and selection is locked before any delayed step
			// runs. The enemy's victory trigger fires at half the end-of-round delay.
			CharacterManager.Inst.DeathTransition = true;

			Board.Inst.SetDarken(DarkenatorType.Board, true, true);

            EventHandler.PlayerDamageCausedGameOver();
			Game.SelectionLocked = true;


			Character.characterAnim.SetTrigger("Dead");
			Character.lightingAnim.SetFloat("Health", 1);
			Character.lightingAnim.SetBool("LowHealth", false);
			StartCoroutine(EdUtils.Delay(MonoSingleton<UI>.Inst.EorDelay/2, ()=>{ 
                Enemy.Character.characterAnim.SetTrigger("Victory");
            }));

			// Once AllyNum has reached the number of selected allies, the round ends as a loss
			// after the delay and the attack queue is stopped. Otherwise the next ally is spawned.
			if(CharacterManager.Inst.AllyNum >= SaveData.GetNumSelectedAllies() )
			{	
				Game.State = GameState.GameOver;
                StartCoroutine(EdUtils.Delay(MonoSingleton<UI>.Inst.EorDelay, () =>
				{
					MonoSingleton<Game>.Inst.EndRound(false);
				}));
				AttackQueue.Inst.StopAttackQueue(true);
			}
			else 
			{
                StartCoroutine(EdUtils.Delay(MonoSingleton<UI>.Inst.EorDelay, () =>
				{
					// The ability bar's value is saved before the old ally is destroyed, so it can
					// be restored after the respawn.
					float cache = MonoSingleton<UI>.Inst.playerAbilityBar.NormalisedValue;

					Pooling.Destroy(Character.gameObject);
					// A guard ends with the ally that raised it.
					DamageMultiplier = 1;
					TurnsTilDamageMultiplerReset = 0;

					CharacterManager.Inst.SpawnPlayerCharacter();
					ResetHealthBar();
					Character.characterAnim.SetTrigger("In");
				
					Board.Inst.SetDarken(DarkenatorType.Board, false);
                    // A move made before the ally fell hands input back at its own round end.
                    if (!Board.PlayerMatchMade) Game.Inst.SelectionReady();

                    //RoundStates can hinder the UI value, set it back
                    MonoSingleton<UI>.Inst.playerAbilityBar.NormalisedValue = cache;
				}));
			}
		}  
		else 
		{			
			Pooling.Instantiate( Enemy.Character.weaponHitEffectLarge, Character.locatorHitEffect.position);

			// Low-health lighting turns on at 25% or less, so 5 of 20 health (0.25) counts.
			Character.lightingAnim.SetBool("LowHealth", HealthPct <= 0.25f);
			Character.characterAnim.SetFloat("Health", HealthPct); 
			Character.characterAnim.SetTrigger("Hit_Small");
		}

		Character.lightingAnim.SetTrigger("Hit");
		
        // The popup gets the damage as a negative number, tagged with the pending hit class and
        // the enemy's element.
        HitNumUI.AddDamage(-damage, PendingHitClass, Enemy.Character.element);
	}

	/// <summary>
	/// Applies and clears queued damage; with RapidReady attacks the board is left darkened and the
	/// match check is not re-armed here.
	/// </summary>
	public void Hit()
	{
		// PendingDamage is cleared after it is applied, so a second call does not deal it again.
		Hit(PendingDamage);
		PendingDamage = 0;
		if(Game.Inst.attackMode != AttackMode.RapidReady)
		{
            // The undarken waits darkenatorOutDelay, but the match check is re-armed at once.
            StartCoroutine(EdUtils.Delay(Board.Inst.darkenatorOutDelay, () =>
            {
                Board.Inst.SetDarken(DarkenatorType.Board, false, false);
            }));
			
			Game.ReadyForMatchCheck = true;
		}
	}
}

using UnityEngine;

/// <summary>
/// A character's special, set up on a scene object that registers itself under its code. Trigger
/// plays the caster's "Ability" animation, whose events call Use and then Contact.
/// </summary>
public class Ability : MonoBehaviour
{
	public string code;
	public string description;
	/// <summary>
	/// Only enemies use this: the first trigger charges, the next one (ContinueMultiSpecialAttack)
	/// releases the effect, unless a hit cancels the charge in between.
	/// </summary>
	public bool multiStage;

	protected Character user;

	protected bool ByPlayer { get { return user.characterSide == CharacterSide.Player; } }

	protected void Awake()
	{
		Abilities.AbilityLookup[code] = this;
	}

	public void Trigger(Character user)
	{
		this.user = user;
		Abilities.CurrentAbility = this;
		if (multiStage && !ByPlayer)
			Enemy.MultiStageSpecialAttacking = !Enemy.MultiStageSpecialAttacking;
		user.characterAnim.SetTrigger("Ability");
	}

	public void Use()
	{
		// Character.AbilityEffectEnd turns these off again.
		UI.Inst.fullscreenSphincterAnim.SetBool(user.element.ToString(), true);
		UI.Inst.fullscreenAnim.SetTrigger("On");
	}

	public void Contact()
	{
		// A multi-stage charge does nothing yet; the release stage applies the effect.
		if (ByPlayer || !Enemy.MultiStageSpecialAttacking)
			Apply();
		End();
	}

	public void CancelMultiTurn()
	{
		Enemy.MultiStageSpecialAttacking = false;
		user.characterAnim.SetTrigger("Normal");
	}

	protected virtual void Apply()
	{
	}

	/// <summary>
	/// A player's special takes the place of the player's move, so the enemy moves next, unless
	/// the hit already queued that. An enemy's special takes the place of its move: the turn goes
	/// back to the player (a fallen ally's successor gets it when it arrives), or the enemy moves
	/// again while the player is stunned.
	/// </summary>
	void End()
	{
		if (ByPlayer)
		{
			if (Game.State == GameState.SpecialAttack)
			{
				Game.State = GameState.WaitingForInput;
				Game.SelectionLocked = true;
				if (Enemy.Health > 0 && !AttackQueue.Inst.ContainsEnemyAttack)
				{
					AttackQueue.Inst.EnqueueAttack(new EnemyAttack());
					Game.Turn += 1;
				}
			}
		}
		else
		{
			Enemy.SpecialAttacking = false;
			if (Player.StunnedTurnsLeft > 0)
			{
				AttackQueue.Inst.EnqueueAttack(new EnemyAttack());
			}
			else
			{
				AttackQueue.EnemyTurn = false;
				if (Player.Health > 0)
				{
					Board.Inst.SetDarken(DarkenatorType.Board, false);
					Game.Inst.SelectionReady();
				}
			}
			AttackQueue.AttackInProgress = false;
		}
	}
}

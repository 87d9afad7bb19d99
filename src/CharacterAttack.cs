using System.Collections;
using UnityEngine;

/// <summary>
/// The bar's character attacks the other side with the attack blocks the bar holds, each worth the
/// character's attack power. The hit lands through the AttackImpact animation event, and the
/// target's HitEnd event ends the attack (Game.PlayerAttackFinished/EnemyAttackFinished).
/// </summary>
public class CharacterAttack : IAttack
{
	AbilityBar bar;

	public CharacterAttack() : this(UI.Inst.playerAbilityBar)
	{
	}

	public CharacterAttack(AbilityBar bar)
	{
		this.bar = bar;
	}

	public IEnumerator Trigger()
	{
		// Charge wisps land first; the list is emptied so the same wisps do not queue another attack.
		while (AttackQueue.CurrentChargeWisps.Exists(w => Effects.Inst.AllActiveWisps.Contains(w)))
			yield return null;
		AttackQueue.CurrentChargeWisps.Clear();

		// A second attack queued for the same match finds the damage already spent.
		if (bar.PendingDamage <= 0 || Enemy.Health <= 0 || Player.Health <= 0)
		{
			AttackQueue.AttackInProgress = false;
			yield break;
		}
		yield return new WaitForSeconds(AttackQueue.Inst.characterAttackInterval);

		int power = bar.Character.Variant is AllyVariant ? ((AllyVariant)bar.Character.Variant).CurrentLevel.attackPower : Enemy.Power;
		int damage = bar.PendingDamage * power;
		bar.PendingDamage = 0;
		bar.ReadyAttack = false;
		if (bar.Character.characterSide == CharacterSide.Enemy)
		{
			Player.PendingDamage = damage;
			Enemy.Inst.Attack();
		}
		else
		{
			Enemy.PendingDamage = damage;
			bar.Character.characterAnim.SetTrigger("Attack");
		}
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// The enemy lays its trap (Enemy.TrapAttack: the "Ability1" animation, whose TrapSpawn event sends
/// the trap wisps). PendingTrap stays set until a trap lands. Without traps the enemy attacks
/// instead, and the player's HitEnd event ends the attack.
/// </summary>
public class TrapAttack : IAttack
{
	public IEnumerator Trigger()
	{
		yield return new WaitForSeconds(AttackQueue.Inst.enemyAttackInterval);
		bool trap = Enemy.TurnsBetweenTrap > 0 && !Enemy.MultiStageSpecialAttacking;
		AttackQueue.PendingTrap = trap;
		Enemy.Inst.TrapAttack();
		if (trap)
		{
			while (AttackQueue.PendingTrap)
				yield return null;
			AttackQueue.AttackInProgress = false;
		}
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// The enemy's full bar fires its special in place of its move; the ability ends the attack.
/// </summary>
public class EnemySpecialAttack : IAttack
{
	public IEnumerator Trigger()
	{
		yield return new WaitForSeconds(AttackQueue.Inst.enemyAttackInterval);
		Enemy.Inst.SpecialAttack();
		if (!Enemy.SpecialAttacking)
			AttackQueue.AttackInProgress = false;
	}
}

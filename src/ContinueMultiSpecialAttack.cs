using System.Collections;
using UnityEngine;

/// <summary>
/// The next enemy turn after a multi-stage special started charging: the charge is released. If a
/// hit cancelled the charge meanwhile, the enemy makes an ordinary move.
/// </summary>
public class ContinueMultiSpecialAttack : IAttack
{
	public IEnumerator Trigger()
	{
		if (!Enemy.MultiStageSpecialAttacking || Enemy.Health <= 0)
		{
			yield return new EnemyAttack().Trigger();
			yield break;
		}
		yield return new WaitForSeconds(AttackQueue.Inst.enemyAttackInterval);
		Enemy.SpecialAttacking = true;
		Enemy.Character.Ability.Trigger(Enemy.Character);
		Enemy.Character.AbilityStart();
	}
}

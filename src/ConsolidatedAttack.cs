using System.Collections;

/// <summary>
/// ConsolidatedAttack mode: at the end of a move, the side that moved attacks once with every
/// attack block it matched. The side is taken when the attack is queued, before Board hands the
/// turn over.
/// </summary>
public class ConsolidatedAttack : IAttack
{
	CharacterAttack attack = new CharacterAttack(AttackQueue.EnemyTurn ? UI.Inst.enemyAbilityBar : UI.Inst.playerAbilityBar);

	public IEnumerator Trigger()
	{
		return attack.Trigger();
	}
}

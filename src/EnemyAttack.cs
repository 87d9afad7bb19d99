using System.Collections;
using UnityEngine;
using CustomUtils;

/// <summary>
/// The enemy's move: it swaps the pair CombatSegment.GetEnemyMatch picks, and the board plays the
/// match out on the enemy's side. Board hands the turn back once the move has settled. A stunned
/// enemy skips the move instead.
/// </summary>
public class EnemyAttack : IAttack
{
	public IEnumerator Trigger()
	{
		while (NUF.Inst.TutorialPanelActive)
			yield return null;
		yield return new WaitForSeconds(AttackQueue.Inst.enemyAttackInterval);
		// A trap's wipe or a cascade may still be running: the enemy swaps on a board at rest.
		while (Board.Wiping || Board.LoopInProgress || !Game.BlocksSettled)
			yield return null;

		PossibleMatch move = null;
		AttackQueue.EnemyTurnSkipped = Enemy.StunnedTurnsLeft > 0;
		if (AttackQueue.EnemyTurnSkipped)
		{
			if (--Enemy.StunnedTurnsLeft == 0 && Abilities.CurrentAbility is StunAbility)
				Pooling.Destroy(((StunAbility)Abilities.CurrentAbility).stunEffectInstance.gameObject);
		}
		else if (Enemy.Health > 0 && Game.State != GameState.GameOver)
		{
			move = ((CombatSegment)Levels.Inst.CurrentSegment).GetEnemyMatch();
		}

		AttackQueue.AttackInProgress = false;
		if (move != null)
		{
			AttackQueue.EnemyTurn = true;
			Game.Inst.ActionSwap(Board.Inst.Tiles.GetItem(move.fromTile), Board.Inst.Tiles.GetItem(move.toTile));
		}
		else
		{
			AttackQueue.EnemyTurn = false;
			Board.Inst.SetDarken(DarkenatorType.Board, false);
			Game.Inst.SelectionReady();
		}
	}
}

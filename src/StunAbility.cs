using UnityEngine;

/// <summary>
/// The other side loses its next turns.
/// </summary>
public class StunAbility : Ability
{
	public GameObject stunEffectPrefab;
	public int turns = 1;

	/// <summary>
	/// Removed when the stun runs out (Board for a stunned player, EnemyAttack for an enemy).
	/// </summary>
	public Transform stunEffectInstance;

	protected override void Apply()
	{
		if (ByPlayer)
			Enemy.StunnedTurnsLeft = turns;
		else
			Player.StunnedTurnsLeft = turns;
		stunEffectInstance = Pooling.Instantiate(stunEffectPrefab, (ByPlayer ? Enemy.Character : Player.Character).locatorStunEffect);
	}
}

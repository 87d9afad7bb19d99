using UnityEngine;

/// <summary>
/// The other side loses its next turns, as many as the caster's ability power.
/// </summary>
public class StunAbility : Ability
{
	public GameObject stunEffectPrefab;

	/// <summary>
	/// Removed when the stun runs out (Board for a stunned player, EnemyAttack for an enemy).
	/// </summary>
	public Transform stunEffectInstance;

	protected override void Apply()
	{
		Character target = ByPlayer ? Enemy.Character : Player.Character;
		if (ByPlayer)
			Enemy.StunnedTurnsLeft = Power;
		else
			Player.StunnedTurnsLeft = Power;
		stunEffectInstance = Pooling.Instantiate(stunEffectPrefab, target.locatorStunEffect);
	}
}

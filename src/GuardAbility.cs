using UnityEngine;

/// <summary>
/// Scales the damage the caster's side takes for some turns; every hit taken meanwhile shows
/// blockEffectPrefab.
/// </summary>
public class GuardAbility : Ability
{
	public GameObject blockEffectPrefab;
	public float damageMultiplier = 0.5f;
	public int turns = 2;

	protected override void Apply()
	{
		if (ByPlayer)
		{
			Player.DamageMultiplier = damageMultiplier;
			Player.TurnsTilDamageMultiplerReset = turns;
			UI.Inst.playerStatusAnim.SetTrigger("Up_On");
		}
		else
		{
			Enemy.DamageMultiplier = damageMultiplier;
			Enemy.TurnsTilDamageMultiplerReset = turns;
			UI.Inst.enemyStatusAnim.SetTrigger("Up_On");
		}
	}
}

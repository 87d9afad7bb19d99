using UnityEngine;

/// <summary>
/// Scales the damage the caster's side takes for as many turns as the caster's ability power;
/// every blocked hit shows blockEffectPrefab.
/// </summary>
public class GuardAbility : Ability
{
	public GameObject blockEffectPrefab;
	public float damageMultiplier = 0.5f;

	protected override void Apply()
	{
		if (ByPlayer)
		{
			Player.DamageMultiplier = damageMultiplier;
			Player.TurnsTilDamageMultiplerReset = Power;
			UI.Inst.playerStatusAnim.SetTrigger("Up_On");
		}
		else
		{
			Enemy.DamageMultiplier = damageMultiplier;
			Enemy.TurnsTilDamageMultiplerReset = Power;
			UI.Inst.enemyStatusAnim.SetTrigger("Up_On");
		}
	}
}

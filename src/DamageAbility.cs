/// <summary>
/// Hits the other side for the caster's ability power.
/// </summary>
public class DamageAbility : Ability
{
	protected override void Apply()
	{
		int power = user.Variant is AllyVariant ? ((AllyVariant)user.Variant).CurrentLevel.abilityPower : ((EnemyVariant)user.Variant).abilityPower;
		if (ByPlayer)
			Enemy.Inst.Hit(power);
		else
			Player.Inst.Hit(power);
	}
}

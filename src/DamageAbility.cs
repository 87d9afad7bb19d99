/// <summary>
/// Hits the other side for the caster's ability power.
/// </summary>
public class DamageAbility : Ability
{
	protected override void Apply()
	{
		if (ByPlayer)
			Enemy.Inst.Hit(Power);
		else
			Player.Inst.Hit(Power);
	}
}

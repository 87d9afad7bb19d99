using UnityEngine;

/// <summary>
/// A character's special bar. Each ability block adds one charge; the bar is full after the
/// character's matchesTilAbility charges. It also holds the attack blocks matched this turn until
/// a CharacterAttack spends them.
/// </summary>
public class AbilityBar : MonoBehaviour
{
	public Animator anim;
	public Transform chargeEffectTarget;

	float charge;
	float maxCharge = 1;

	public Character Character { get; private set; }
	public int PendingDamage { get; set; }
	public bool ReadyAttack { get; set; }

	public float NormalisedValue
	{
		get { return charge / maxCharge; }
		set { SetCharge(value * maxCharge); }
	}

	public void Init(Character owner)
	{
		Character = owner;
		if (owner.Variant is AllyVariant)
			maxCharge = ((AllyVariant)owner.Variant).CurrentLevel.matchesTilAbility;
		else
			maxCharge = ((EnemyVariant)owner.Variant).matchesTilAbility;
		Reset(false, true);
		anim.SetBool("On", true);
	}

	/// <summary>
	/// Charges past the top are dropped, so adding infinity fills the bar.
	/// </summary>
	public void Add(float amount)
	{
		SetCharge(Mathf.Min(charge + amount, maxCharge));
	}

	public void Fill()
	{
		Add(float.PositiveInfinity);
	}

	public void Empty()
	{
		SetCharge(0);
	}

	public void Reset(bool animate, bool clearAttack)
	{
		Empty();
		if (clearAttack)
		{
			PendingDamage = 0;
			ReadyAttack = false;
		}
		if (animate)
			anim.SetTrigger("Reset");
	}

	/// <summary>
	/// The bar's button: a full player bar fires the character's special on the player's turn.
	/// </summary>
	public void Pressed()
	{
		if (NormalisedValue < 1 || Character.characterSide != CharacterSide.Player || AttackQueue.EnemyTurn ||
			Game.SelectionLocked || Game.State != GameState.WaitingForInput)
			return;
		Reset(true, false);
		Player.Inst.SpecialAttack(Character);
	}

	void SetCharge(float value)
	{
		charge = value;
		anim.SetFloat("Fill", NormalisedValue);
		anim.SetBool("Full", charge >= maxCharge);
	}
}

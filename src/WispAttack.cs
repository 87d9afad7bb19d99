using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Waits for the damage wisps in flight (they hit on arrival) and clears them, so each wisp is
/// counted by one attack only.
/// </summary>
public class WispAttack : IAttack
{
	public IEnumerator Trigger()
	{
		var wisps = new List<Effects.DamageWisp>(AttackQueue.CurrentDamageWisps);
		AttackQueue.CurrentDamageWisps.Clear();
		while (wisps.Exists(w => Effects.Inst.AllActiveWisps.Contains(w)))
			yield return null;
		AttackQueue.AttackingDamageWisps = 0;
		AttackQueue.AttackInProgress = false;
	}
}

using UnityEngine;

/// <summary>
/// An attack or ability effect. The art faces the enemy, so an effect cast from the enemy's side is
/// mirrored to face the player.
/// </summary>
public class AbilityEffect : MonoBehaviour
{
	public void Init(CharacterSide side, bool mirrorForEnemy)
	{
		if (mirrorForEnemy && side == CharacterSide.Enemy)
		{
			Vector3 s = transform.localScale;
			transform.localScale = new Vector3(-s.x, s.y, s.z);
		}
	}
}

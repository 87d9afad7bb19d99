using UnityEngine;

/// <summary>
/// The ally list's scroller; CharacterManager tells it how many entries the list holds.
/// </summary>
public class ScrollSnap : MonoBehaviour
{
	public int numElements;
}

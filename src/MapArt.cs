/*
 * Inspector-set data for a map chapter: name, unlock star count, animator and nodes.
 */
using UnityEngine;

public class MapArt : MonoBehaviour {

	[SerializeField]
	public string chapterName;
	[SerializeField]
	public int starsToUnlock;
	[SerializeField]
	public Animator anim;
	[SerializeField]
	public MapNode[] nodes;


	public void Init() {
	}
}

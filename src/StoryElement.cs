/*
 * Holds one level's ordered story nodes and a character-select flag.
 */
using UnityEngine;

public class StoryElement : MonoBehaviour
{
	public StoryNode[] storyNodes;
	public bool skipCharacterSelect;
}

/*
 * Deletes every key stored in PlayerPrefs when resetSaveData is called.
 */
using UnityEngine;
using CustomUtils;

public class ResetSaveData : MonoBehaviour {

	public void resetSaveData () 
	{
		PlayerPrefs.DeleteAll ();
	}

}

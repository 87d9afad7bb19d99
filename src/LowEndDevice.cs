/*
 * Holds inspector-set device tier settings and a static low-tier flag that starts false and is
 * shared by all instances.
 */
using UnityEngine;

public class LowEndDevice : MonoBehaviour {
	public static bool isLowTier = false;

	[SerializeField]
	public IosDeviceGroup[] iosDeviceGroups;
	[SerializeField]
	public float androidTargetDpi;
	[SerializeField]
	public int androidQualityLevel;
	[SerializeField]
	public GameObject[] objectsToDisable;


	void Awake() {
		if (!Game.FirstLaunch) {
			Debug.Log ("Low End Devices Init");
		}
	}
}

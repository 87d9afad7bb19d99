/*
 * Multiplies the child trail's start width by the world Y scale.
 */
using UnityEngine;

public class ScaleTrail : MonoBehaviour {
	void Start() {
		GetComponentInChildren<TrailRenderer>().startWidth *= transform.lossyScale.y;
	}
}

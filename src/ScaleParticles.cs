/*
 * Multiplies each child particle system's start size, start speed and gravity by the object's
 * absolute world X scale, so effects match a scaled parent.
 */
using UnityEngine;
using System.Collections;

public class ScaleParticles : MonoBehaviour {

	private int scaled = 0;
	
	void Start() {
		if(scaled < 2) {
			StartCoroutine(Scale());
		}
	}

	IEnumerator Scale() {
		Vector3 parentScale = transform.lossyScale;
		float scale = Mathf.Abs(parentScale.x);
		
		while (true) {
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			// Waits one frame at a time until at least one particle system exists among the
			// children.
			if (particles.Length == 0) {
				yield return null;
				continue;
			}
			
			for (int i = 0; i < particles.Length; i++) {
				particles[i].Stop();
				particles[i].Clear();
				particles[i].startSize *= scale;
				particles[i].startSpeed *= scale;
				particles[i].gravityModifier *= scale;
				particles[i].Play();
			}
			
			scaled++;
			yield break;
		}
	}
}

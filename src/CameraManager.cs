/*
 * Shakes a set of transforms and eases one orthographic camera toward a focus point or back. The
 * resting position and size are captured once in Start, and both focus methods lerp over focusTime
 * seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using CustomUtils;
using System.Collections.Generic;

public class CameraManager : MonoSingleton<CameraManager> {
	public float focusTime;
    public AnimationCurve shakeCurve;
    public Camera camera;
    public Transform cameraTransform;
    public Transform[] shakeTransforms;

    /// <summary>
    /// Captured in Start; FocusPoint always starts from these values, not from the camera's current
    /// state.
    /// </summary>
    Vector3 origPos;
	float origSize;
    IEnumerator shakeCoroutine;
    List<Vector3> originalPositions;
    
    void Start() {
        if (cameraTransform == null)
            cameraTransform = camera.transform;
		origPos = cameraTransform.position;
		origSize = camera.orthographicSize;
	}

    public void ScreenShake(float duration, float magnitude) {
        // A shake that is already running is stopped and its transforms restored first, so the new
        // baseline isn't recorded mid-offset.
        if (shakeCoroutine != null) {
            StopCoroutine(shakeCoroutine);
            for (int i = 0; i < originalPositions.Count; ++i) {
                shakeTransforms[i].localPosition = originalPositions[i];
            }
        }

        originalPositions = new List<Vector3>();
        foreach (Transform t in shakeTransforms)
            originalPositions.Add(t.localPosition);

        StartCoroutine (shakeCoroutine = ZennoNix.PausableTimerLoop (duration, (f) => {
            // Each step offsets x and y by a random amount within plus or minus curve(f) times
            // magnitude, and the loop holds while Game.Paused is true.
            float shake = shakeCurve.Evaluate (f) * magnitude;
            for (int i = 0; i < shakeTransforms.Length; i++) {
                shakeTransforms [i].localPosition = originalPositions [i] + new Vector3 (UnityEngine.Random.Range (-shake, shake), UnityEngine.Random.Range (-shake, shake));
            }
        }, () => {
			for (int i = 0; i < originalPositions.Count; ++i) {
				shakeTransforms[i].localPosition = originalPositions[i];
			}
		}, () => Game.Paused, false));
    }

	public void FocusPoint(Vector3 newPos, float size){
		Vector3 startPos = origPos;
		float startSize = origSize;

		Vector3 targetPos = new Vector3 (newPos.x, newPos.y, cameraTransform.position.z);
		float targetSize = size;

		StartCoroutine(ZennoNix.TimerLoop(focusTime, (f) => {
			cameraTransform.position = Vector3.Lerp(startPos, targetPos, f);
			camera.orthographicSize = Mathf.Lerp(startSize, targetSize, f);		
		}));
	}

	public void FocusOriginal(){
		// Starts from wherever the camera is now, so it can return from a focus that is only part
		// done.
		Vector3 startPos = cameraTransform.position;
		float startSize = camera.orthographicSize;

		Vector3 targetPos = origPos;
		float targetSize = origSize;

		StartCoroutine(ZennoNix.TimerLoop(focusTime, (f) => {
			cameraTransform.position = Vector3.Lerp(startPos, targetPos, f);
			camera.orthographicSize = Mathf.Lerp(startSize, targetSize, f);		
		}));
	}
}

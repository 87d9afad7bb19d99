/*
 * Toggles its Camera and GameObject off and back on whenever Game.ResetCameras fires, subscribing
 * in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class CameraRestart : MonoBehaviour
{
    private Camera _cam;
    private Camera Cam
    {
        get => (_cam == null ? _cam = GetComponent<Camera>() : _cam);
    }

    void Awake()
    {
        Game.ResetCameras += ResetCamera;
    }

    void OnDestroy()
    {
        Game.ResetCameras -= ResetCamera;
    }

    public void ResetCamera()
    {
        Cam.enabled = false;
        Cam.enabled = true;

        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }
}

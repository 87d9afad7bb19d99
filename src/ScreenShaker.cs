/*
 * Forwards the configured shake duration and magnitude to the camera manager's screen shake.
 */
using UnityEngine;

public class ScreenShaker : MonoBehaviour 
{
    public float duration = 0.5f;
    public float magnitude = 0.15f;

	public void ScreenShake()
    {
        CameraManager.Inst.ScreenShake(duration, magnitude);
    }
}

/*
 * Logs the render queue of the mask image's material and of the renderer's shared material at
 * Start, so the two draw orders can be compared.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskSprite : MonoBehaviour
{
    public Image maskImage;
    public new Renderer renderer;

    void Start()
    {
        Debug.Log("Mask Image queue " + maskImage.material.renderQueue);
        Debug.Log("Renderer Image " + renderer.sharedMaterial.renderQueue);
    }
}

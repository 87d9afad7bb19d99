using CustomUtils;
using UnityEngine;

/// <summary>
/// Moves a character between the sorting layers its sprites draw in and the layers that decide
/// which camera draws it.
/// </summary>
public class SwitchSpriteLayer : MonoBehaviour
{
    public void SetLayer(string layerName)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = layerName;
        }
    }

    public void SetRenderLayer(string layerName)
    {
        gameObject.SetLayerRecursive(layerName);
    }
}

/*
 * Copies three colors from a material shared through ShareMaterial into public fields at start,
 * then writes the fields back every frame, so editing or animating the fields drives the shared
 * material.
 */
using UnityEngine;

public class CharacterLighting : MonoBehaviour
{
    public ShareMaterial shareMaterial;
    private Material sharedMat;
    public Color _Color;
    public Color _RimColor;
    public Color _FlashColor;

    private void Start()
    {
        if (shareMaterial == null)
        {
            shareMaterial = GetComponentInChildren<ShareMaterial>();
        }
        sharedMat = shareMaterial.SharedMat;

        // With no material, Update also skips, since it checks the same field.
        if (sharedMat == null)
        {
            return;
        }
        _Color = sharedMat.GetColor("_Color");
        _RimColor = sharedMat.GetColor("_RimColor");
        _FlashColor = sharedMat.GetColor("_FlashColor");
    }
    
    private void Update()
    {
        if (sharedMat == null)
        {
            return;
        }
        sharedMat.SetColor("_Color", _Color);
        sharedMat.SetColor("_RimColor", _RimColor);
        sharedMat.SetColor("_FlashColor", _FlashColor);
    }
}

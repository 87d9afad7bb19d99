using UnityEngine;

/// <summary>
/// Gives all the renderers of a character one material of their own, so changing it recolours
/// this character only. SharedMat is null when the character has no material.
/// </summary>
public class ShareMaterial : MonoBehaviour
{
    Material sharedMat;

    public Material SharedMat
    {
        get
        {
            if (!sharedMat)
            {
                Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
                if (renderers.Length > 0 && renderers[0].sharedMaterial)
                {
                    sharedMat = new Material(renderers[0].sharedMaterial);
                    foreach (Renderer r in renderers)
                    {
                        r.sharedMaterial = sharedMat;
                    }
                }
            }
            return sharedMat;
        }
    }

    /// <summary>
    /// While an event supplies a shader, puts it on the material with the event's texture and
    /// colour and this character's two shader values.
    /// </summary>
    public void SetShader(float property1, float property2)
    {
        if (!SpecialEvent.EventShader || SpecialEvent.ShaderDisabled || !SharedMat)
        {
            return;
        }
        SharedMat.shader = SpecialEvent.EventShader;
        SharedMat.SetTexture("_EventTex", SpecialEvent.ShaderTexture);
        if (SpecialEvent.ShaderColor.HasValue)
        {
            SharedMat.SetColor("_EventColor", SpecialEvent.ShaderColor.Value);
        }
        SharedMat.SetFloat("_EventProperty1", property1);
        SharedMat.SetFloat("_EventProperty2", property2);
    }
}

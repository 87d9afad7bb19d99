using UnityEngine;

/// <summary>
/// An easy to use set of references to animators on a prefab.
/// </summary>
public class FunctionalityLookup : MonoBehaviour
{
    public Animator anim;
}

/*
 * Destroys every child of parent; Unity removes them at the end of the frame.
 */
using UnityEngine;

public static class UnityUtil
{
    public static void DestroyAllChildren(GameObject parent)
    {
        foreach (Transform child in parent.transform)
        {
            Object.Destroy(child.gameObject);
        }
    }
}

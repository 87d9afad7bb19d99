using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiate and Destroy through a pool per prefab. Destroy parks the instance inactive at the
/// root; the next Instantiate of the same prefab takes it back, reset to the prefab's transform,
/// and runs its Awake again. Objects the pool did not make are destroyed for real.
/// </summary>
public static class Pooling
{
    static Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    static Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    public static Transform Instantiate(GameObject prefab, Vector3? position, Quaternion? rotation = null, Vector3? scale = null)
    {
        return Instantiate(prefab, null, position, rotation, scale);
    }

    public static Transform Instantiate(GameObject prefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null, Vector3? scale = null)
    {
        GameObject instance = null;
        Stack<GameObject> pool;
        if (pools.TryGetValue(prefab, out pool))
        {
            // Pooled objects die with the scene, so dead entries are skipped.
            while (!instance && pool.Count > 0)
            {
                instance = pool.Pop();
            }
        }
        bool reused = instance;
        if (!reused)
        {
            instance = (GameObject)Object.Instantiate(prefab, parent);
        }
        prefabOf[instance] = prefab;

        Transform t = instance.transform;
        if (reused)
        {
            t.SetParent(parent, false);
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            t.localScale = prefab.transform.localScale;
        }
        if (position.HasValue)
        {
            t.position = position.Value;
        }
        if (rotation.HasValue)
        {
            t.rotation = rotation.Value;
        }
        if (scale.HasValue)
        {
            t.localScale = scale.Value;
        }

        instance.SetActive(true);
        if (reused)
        {
            instance.SendMessage("Awake", SendMessageOptions.DontRequireReceiver);
        }
        return t;
    }

    public static void Destroy(GameObject instance)
    {
        GameObject prefab;
        if (!prefabOf.TryGetValue(instance, out prefab))
        {
            Object.Destroy(instance);
            return;
        }
        prefabOf.Remove(instance);
        instance.SetActive(false);
        instance.transform.SetParent(null, false);

        Stack<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pools[prefab] = pool = new Stack<GameObject>();
        }
        pool.Push(instance);
    }

    /// <summary>
    /// Puts an instance of newPrefab in the place of instance (same parent, position and sibling
    /// order) and returns the old one to its pool.
    /// </summary>
    public static GameObject Swap(GameObject instance, GameObject newPrefab)
    {
        Transform old = instance.transform;
        Transform swapped = Instantiate(newPrefab, old.parent, old.position);
        swapped.SetSiblingIndex(old.GetSiblingIndex());
        Destroy(instance);
        return swapped.gameObject;
    }
}

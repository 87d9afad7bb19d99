using UnityEngine;

/// <summary>
/// Base of the scene's single managers. Inst finds the live instance on first use and keeps it;
/// once that instance is destroyed the next read looks again, and null means none is in the scene.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour, ISingletonMonoBehaviour where T : MonoSingleton<T>
{
    static T inst;

    public static T Inst
    {
        get
        {
            if (!inst)
            {
                inst = FindObjectOfType<T>();
            }
            return inst;
        }
    }

    bool ISingletonMonoBehaviour.isSingletonObject { get { return true; } }
}

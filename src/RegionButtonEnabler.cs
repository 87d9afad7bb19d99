/*
 * Shows the referenced object only when the region is US and hides it otherwise, once on Awake.
 */
using UnityEngine;

public class RegionButtonEnabler : MonoBehaviour
{
    public GameObject objectToEnable;

    void Awake()
    {
        if (Region.S_Region == Region.ERegion.US)
        {
            objectToEnable.SetActive(true);
        }
        else
        {
            objectToEnable.SetActive(false);
        }
    }
}

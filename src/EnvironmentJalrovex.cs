/*
 * Marks an environment with a name and describes one parallax layer.
 */
using System;
using UnityEngine;

public class EnvironmentJalrovex : MonoBehaviour
{
    public string environmentName;
}

[Serializable]
public class ParalaxLayer
{
    public Transform t;
    public float speedPct;
    public Vector3 OriginalPosition { get; set; }
}

using System;
using UnityEngine;

/// <summary>
/// One stop of the exploration chase; instance is the obstacle object in the spawned environment.
/// </summary>
[Serializable]
public class Obstacle
{
	public Element element;
	public int matchesRequired;
	public TrapBlocker.Type trapType;
	public int numTraps;
	public float offset;
	public Transform instance;
}

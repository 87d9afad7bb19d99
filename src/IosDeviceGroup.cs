/*
 * Serializable group of iOS device generations that share a resolution multiplier and a quality
 * level.
 */
using System;
using UnityEngine;
using UnityEngine.iOS;

[Serializable]
public struct IosDeviceGroup
{
	public DeviceGeneration[] devices;
	public float resolutionMultiplier;
	public int qualityLevel;
}

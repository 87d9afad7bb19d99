/*
 * Assembly-internal interface that reports whether an object is the singleton instance.
 */
using UnityEngine;

interface ISingletonMonoBehaviour
{
	bool isSingletonObject { get; }
}

/*
 * Has empty OnEnable and OnDisable handlers, so toggling the component does nothing.
 */
using UnityEngine;

public class EnableLogger : MonoBehaviour
{
	void OnEnable()
	{
	}

	void OnDisable()
	{
	}
}

/*
 * Routes analytics calls to the Android implementation; no platform check is made here.
 */
using System.Collections;
using UnityEngine;

public class KTAnalyticsCommon : MonoBehaviour 
{
	public static void SetUserProperty(string name, object value)
	{
		KTAnalyticsAndroid.SetUserProperty(name,value);
	}
	
	public static void LogEvent(string name, Hashtable properties)
	{
		KTAnalyticsAndroid.LogEvent (name, properties);
	}
}

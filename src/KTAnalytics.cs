/*
 * Static analytics entry points that forward user properties and events unchanged to
 * KTAnalyticsCommon.
 */
using System.Collections;
using UnityEngine;

public class KTAnalytics : MonoBehaviour 
{
	public static void SetUserProperty(string name, object value)
	{
		KTAnalyticsCommon.SetUserProperty (name,value);
	}
	
	public static void LogEvent(string name, Hashtable properties)
	{
		KTAnalyticsCommon.LogEvent (name,properties);
	}
}

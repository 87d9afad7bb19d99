/*
 * Converts C# values into Java boxed objects and passes them through JNI to the static Java
 * adapter held by KTPlayAndroid.
 */
using System.Collections;
using UnityEngine;

public class KTAnalyticsAndroid : MonoBehaviour 
{
	/// <summary>
	/// Only int, long, double, string and bool values are sent; any other type, including float, is
	/// dropped without a call.
	/// </summary>
	public static void SetUserProperty (string name, object value)
	{
		if (value is int) 
		{
			AndroidJavaObject jo = new AndroidJavaObject("java.lang.Integer", (int)value);
			KTPlayAndroid.joKTPlayAdapter.CallStatic("setUserProperty", name, jo);
		}
		else if (value is long) 
		{
			AndroidJavaObject jo = new AndroidJavaObject("java.lang.Long", (long)value);
			KTPlayAndroid.joKTPlayAdapter.CallStatic("setUserProperty", name, jo);
		}
		else if (value is double) 
		{
			AndroidJavaObject jo = new AndroidJavaObject("java.lang.Double", (double)value);
			KTPlayAndroid.joKTPlayAdapter.CallStatic("setUserProperty", name, jo);
		}
		else if (value is string) 
		{
			// Strings go straight to the call because JNI passes them as java.lang.String.
			KTPlayAndroid.joKTPlayAdapter.CallStatic("setUserProperty", name, (string)value);
		}
		else if (value is bool) 
		{
			AndroidJavaObject jo = new AndroidJavaObject("java.lang.Boolean", (bool)value);
			KTPlayAndroid.joKTPlayAdapter.CallStatic("setUserProperty", name, jo);
		}
	}

	/// <summary>
	/// A null property table sends no event at all, while an entry with an unsupported value type
	/// is skipped and the event still sent.
	/// </summary>
	public static void LogEvent (string name, Hashtable properties)
	{
		if (properties == null)
			return;
		// Each supported entry is boxed and put into a java.util.HashMap built here, which is then
		// passed to the adapter.
		AndroidJavaObject jo_properties = new AndroidJavaObject("java.util.HashMap");
		foreach (DictionaryEntry entry in properties)
		{
			if (entry.Value is int) 
			{
				AndroidJavaObject jo = new AndroidJavaObject("java.lang.Integer", (int)entry.Value);
				jo_properties.Call<string>("put", entry.Key, jo);
			}
			else if (entry.Value is long) 
			{
				AndroidJavaObject jo = new AndroidJavaObject("java.lang.Long", (long)entry.Value);
				jo_properties.Call<string>("put", entry.Key, jo);
			}
			else if (entry.Value is double) 
			{
				AndroidJavaObject jo = new AndroidJavaObject("java.lang.Double", (double)entry.Value);
				jo_properties.Call<string>("put", entry.Key, jo);
			}
			else if (entry.Value is string) 
			{
				jo_properties.Call<string>("put", entry.Key, (string)entry.Value);
			}
			else if (entry.Value is bool) 
			{
				AndroidJavaObject jo = new AndroidJavaObject("java.lang.Boolean", (bool)entry.Value);
				jo_properties.Call<string>("put", entry.Key, jo);
			}
		}
		KTPlayAndroid.joKTPlayAdapter.CallStatic("logEvent", name, jo_properties);
	}
}

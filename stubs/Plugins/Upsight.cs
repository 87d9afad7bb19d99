// Stand-in for the Upsight analytics SDK. Nothing is sent: custom events, user attributes and the
// push registration are kept in public statics for tests to read.
using System.Collections.Generic;

public static class Upsight
{
	public static readonly List<(string name, Dictionary<string, object> properties)> customEvents = new List<(string, Dictionary<string, object>)>();
	public static readonly Dictionary<string, object> userAttributes = new Dictionary<string, object>();
	public static bool registeredForPush;

	public static void recordCustomEvent(string eventName, Dictionary<string, object> properties)
	{
		customEvents.Add((eventName, properties));
	}

	public static void setUserAttributeBool(string key, bool value) { userAttributes[key] = value; }
	public static void setUserAttributeInt(string key, int value) { userAttributes[key] = value; }
	public static void setUserAttributeFloat(string key, float value) { userAttributes[key] = value; }
	public static void setUserAttributeString(string key, string value) { userAttributes[key] = value; }

	public static void registerForPushNotifications() { registeredForPush = true; }
	public static void unregisterForPushNotifications() { registeredForPush = false; }
}

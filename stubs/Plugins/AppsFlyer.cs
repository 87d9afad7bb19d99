// Stand-in for the AppsFlyer Unity plugin (AppsFlyer, AFInAppEvents). Nothing is sent and no
// conversion data arrives: calls and rich events are kept in public statics for tests to read.
using System.Collections.Generic;

public static class AppsFlyer
{
	public static readonly List<string> calls = new List<string>();
	public static readonly List<(string eventName, Dictionary<string, string> values)> richEvents = new List<(string, Dictionary<string, string>)>();

	public static void init(string devKey) { calls.Add("init " + devKey); }
	public static void setAppID(string appID) { calls.Add("setAppID " + appID); }

	public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
	{
		calls.Add("loadConversionData " + callbackObject + " " + callbackMethod + " " + callbackFailedMethod);
	}

	public static void createValidateInAppListener(string callbackObject, string callbackMethod, string callbackFailedMethod)
	{
		calls.Add("createValidateInAppListener " + callbackObject + " " + callbackMethod + " " + callbackFailedMethod);
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		richEvents.Add((eventName, eventValues));
	}
}

public static class AFInAppEvents
{
	public const string CURRENCY = "af_currency";
	public const string REVENUE = "af_revenue";
	public const string QUANTITY = "af_quantity";
	public const string PURCHASE = "af_purchase";
}

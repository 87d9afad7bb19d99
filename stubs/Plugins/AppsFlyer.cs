// Stand-in for the AppsFlyer Unity plugin (AppsFlyer, AFInAppEvents). Nothing is sent: calls and
// rich events are kept in public statics for tests to read. No attribution server answers: a
// conversion-data request is answered through SendMessage to the named object only with the data a
// test gave SetConversionData; with none, nothing is called.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
	public static readonly List<string> calls = new List<string>();
	public static readonly List<(string eventName, Dictionary<string, string> values)> richEvents = new List<(string, Dictionary<string, string>)>();

	static string conversionData;

	public static void SetConversionData(string data) { conversionData = data; }

	public static void init(string devKey) { calls.Add("init " + devKey); }
	public static void setAppID(string appID) { calls.Add("setAppID " + appID); }

	public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
	{
		calls.Add("loadConversionData " + callbackObject + " " + callbackMethod + " " + callbackFailedMethod);
		GameObject target = conversionData != null ? GameObject.Find(callbackObject) : null;
		if (target) target.SendMessage(callbackMethod, conversionData);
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

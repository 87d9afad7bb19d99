// Stand-in for the Heyzap Ads SDK (HeyzapAds, HZInterstitialAd, HZIncentivizedAd). No ad is played:
// an ad is always available, and Show reports to the display listener at once the states the SDK
// sends for a watched ad: "show", for a rewarded video "incentivized_result_complete", then "hide".
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		public static bool started;
		internal static bool debugLogs;

		public static void Start(string publisherId, int options)
		{
			started = true;
		}

		public static void ShowDebugLogs()
		{
			debugLogs = true;
		}

		public static void ShowMediationTestSuite()
		{
			Debug.Log("[Heyzap] mediation test suite: no ad networks here");
		}

		internal static void LogState(string adType, string adState)
		{
			if (debugLogs)
				Debug.Log("[Heyzap] " + adType + ": " + adState);
		}
	}

	public static class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);

		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }

		public static bool IsAvailable() { return true; }

		public static void Show()
		{
			Report("show");
			Report("hide");
		}

		static void Report(string adState)
		{
			HeyzapAds.LogState("interstitial", adState);
			if (listener != null)
				listener(adState, "default");
		}
	}

	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);

		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }

		public static bool IsAvailable() { return true; }

		public static void Fetch()
		{
			Report("available");
		}

		public static void Show()
		{
			Report("show");
			Report("incentivized_result_complete");
			Report("hide");
		}

		static void Report(string adState)
		{
			HeyzapAds.LogState("incentivized", adState);
			if (listener != null)
				listener(adState, "default");
		}
	}
}

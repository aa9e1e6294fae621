/*
 * Static wrapper over the ad SDK. Initialise starts it, and the other methods forward to its
 * incentivized and interstitial ad classes to set display listeners, fetch, check availability and
 * show. The string constants name ad display events and incentivized results.
 */
using Heyzap;
using UnityEngine;

public static class SteppyAds
{
	public static void Initialise()
	{
		HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 1);
	}

	/// <summary>
	/// The listener is handed straight to the SDK's incentivized ad class.
	/// </summary>
	public static void SetIncentivisedDisplayListener(HZIncentivizedAd.AdDisplayListener listener)
	{
		HZIncentivizedAd.SetDisplayListener(listener);
	}

	public static bool IsIncentivisedAvailable()
	{
		return HZIncentivizedAd.IsAvailable();
	}

	public static void ShowIncentivised()
	{
		HZIncentivizedAd.Show();
	}

	public static void FetchIncentivised()
	{
		HZIncentivizedAd.Fetch();
	}

	public static void SetInterstitialDisplayListener(HZInterstitialAd.AdDisplayListener listener)
	{
		HZInterstitialAd.SetDisplayListener(listener);
	}

	public static bool IsInterstitialAvailable()
	{
		return HZInterstitialAd.IsAvailable();
	}

	public static void ShowInterstitial()
	{
		HZInterstitialAd.Show();
	}

	public static void FetchInterstitial()
	{
		HZInterstitialAd.Fetch();
	}

	public static void TestSuite()
	{
		HeyzapAds.ShowMediationTestSuite();
	}

	public const string SHOW = "show";

	public const string AVAILABLE = "available";

	public const string HIDE = "hide";

	public const string SHOW_FAILED = "failed";

	public const string FETCH_FAILED = "fetch_failed";

	public const string AUDIO_STARTING = "audio_starting";

	public const string AUDIO_FINISHED = "audio_finished";

	public const string INCENTIVIZED_RESULT_COMPLETE = "incentivized_result_complete";

	public const string INCENTIVIZED_RESULT_INCOMPLETE = "incentivized_result_incomplete";
}

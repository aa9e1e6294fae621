// Stand-in for the Heyzap ads plug-in: no network; Fetch makes an ad available, Show reports it shown and watched to the listener the game set, then it is gone until the next Fetch.
namespace Heyzap
{
	public class HeyzapAds
	{
		/// <summary>
		/// Starts nothing: both arguments are ignored, whereas the Heyzap plug-in initializes its
		/// ad SDK with them.
		/// </summary>
		public static void Start(string publisherId, int options)
		{
		}

		public static void ShowMediationTestSuite()
		{
		}
	}

	public class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		static readonly AdStandIn s_ad = new AdStandIn();
		static AdDisplayListener s_listener;

		public static void SetDisplayListener(AdDisplayListener listener) { s_listener = listener; }
		public static void Fetch() { s_ad.Fetch(Report); }
		public static bool IsAvailable() { return s_ad.available; }
		public static void Show() { s_ad.Show(Report, "incentivized_result_complete"); }

		static void Report(string state) { s_listener?.Invoke(state, AdStandIn.DefaultTag); }
	}

	public class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		static readonly AdStandIn s_ad = new AdStandIn();
		static AdDisplayListener s_listener;

		public static void SetDisplayListener(AdDisplayListener listener) { s_listener = listener; }
		public static void Fetch() { s_ad.Fetch(Report); }
		public static bool IsAvailable() { return s_ad.available; }
		public static void Show() { s_ad.Show(Report, null); }

		static void Report(string state) { s_listener?.Invoke(state, AdStandIn.DefaultTag); }
	}

	class AdStandIn
	{
		public const string DefaultTag = "default";
		public bool available;

		public void Fetch(System.Action<string> report)
		{
			available = true;
			// Reported at once with no network request, unlike the plug-in's fetch, which reports
			// once an ad has loaded.
			report("available");
		}

		public void Show(System.Action<string> report, string watchedState)
		{
			if (!available)
			{
				report("failed");
				return;
			}
			available = false;
			report("show");
			if (watchedState != null)
				report(watchedState);
			report("hide");
		}
	}
}

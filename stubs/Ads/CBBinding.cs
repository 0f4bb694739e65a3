// Stand-in for the Chartboost interstitial-ads plug-in. Nothing is shown; the host can read how many
// interstitials were asked for.
namespace Chartboost
{
	public class CBBinding
	{
		/// <summary>Host-facing: interstitials asked for since the last reset.</summary>
		public static int hostInterstitialsShown;

		private static bool _initialized;

		public static void init(string appId, string appSignature)
		{
			_initialized = true;
		}

		public static void showInterstitial(string location)
		{
			if (_initialized)
				hostInterstitialsShown++;
		}

		public static void HostReset()
		{
			_initialized = false;
			hostInterstitialsShown = 0;
		}
	}
}

// Unibill billing plug-in: the billing interfaces and enums the project held, as it held them.
namespace Unibill.Impl
{
	/// <summary>
	/// INITIALISING is 0, so a default BillerState reads as still initialising.
	/// </summary>
	public enum BillerState
	{
		INITIALISING,
		INITIALISED,
		INITIALISED_WITH_ERROR,
		INITIALISED_WITH_CRITICAL_ERROR
	}

	public enum BillingPlatform
	{
		GooglePlay,
		AmazonAppstore,
		SamsungApps,
		AppleAppStore,
		MacAppStore,
		WindowsPhone8,
		Windows8_1,
		UnityEditor
	}

	public interface IBillingService
	{
		void initialise(IBillingServiceCallback biller);
		void purchase(string item);
		void restoreTransactions();
	}

	public interface IRawBillingPlatformProvider
	{
		IRawGooglePlayInterface getGooglePlay();
		IRawAmazonAppStoreBillingInterface getAmazon();
		IStoreKitPlugin getStorekit();
		IRawSamsungAppsBillingService getSamsung();
	}

	/// <summary>
	/// PRODUCTION is 0 and so is the default mode.
	/// </summary>
	public enum SamsungAppsMode
	{
		PRODUCTION,
		ALWAYS_SUCCEED,
		ALWAYS_FAIL
	}
}

// Stand-in for the AdColony video-ads plug-in. No video is ever loaded unless the host makes one
// available (HostMakeVideoAvailable); offering it then plays it to its end and reports its reward.
public class AdColony
{
	public delegate void V4VCResultDelegate(bool success, string currencyName, int currencyAmount);

	public static V4VCResultDelegate OnV4VCResult;

	private static bool _configured;
	private static string _videoCurrency;
	private static int _videoAmount;

	public static void Configure(string app_version, string app_id, params string[] zone_ids)
	{
		_configured = true;
	}

	public static bool IsV4VCAvailable()
	{
		return _configured && _videoAmount > 0;
	}

	public static void OfferV4VC(bool postPopup)
	{
		if (!IsV4VCAvailable())
			return;
		int amount = _videoAmount;
		_videoAmount = 0;
		if (OnV4VCResult != null)
			OnV4VCResult(true, _videoCurrency, amount);
	}

	/// <summary>Host-facing: one reward video is ready, worth amount of currency.</summary>
	public static void HostMakeVideoAvailable(string currency, int amount)
	{
		_videoCurrency = currency;
		_videoAmount = amount;
	}

	/// <summary>Host-facing: unconfigured, no video, no handler.</summary>
	public static void HostReset()
	{
		_configured = false;
		_videoAmount = 0;
		OnV4VCResult = null;
	}
}

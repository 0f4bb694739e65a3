// Stand-in for the Tapjoy offer-wall plug-in (TapjoyPlugin, TapjoyViewType). No wall is shown: the
// offer view opens and closes at once. The point balance the Tapjoy server would hold is kept here;
// it grows only when the host calls HostEarnPoints.
using System;
using System.Collections.Generic;

public enum TapjoyViewType
{
	OFFERWALL
}

public static class TapjoyPlugin
{
	public static event Action connectCallSucceeded;
	public static event Action connectCallFailed;
	public static event Action<int> getTapPointsSucceeded;
	public static event Action getTapPointsFailed;
	public static event Action<int> spendTapPointsSucceeded;
	public static event Action spendTapPointsFailed;
	public static event Action awardTapPointsSucceeded;
	public static event Action awardTapPointsFailed;
	public static event Action<int> tapPointsEarned;
	public static event Action getFullScreenAdSucceeded;
	public static event Action getFullScreenAdFailed;
	public static event Action getDisplayAdSucceeded;
	public static event Action getDisplayAdFailed;
	public static event Action videoAdStarted;
	public static event Action videoAdFailed;
	public static event Action videoAdCompleted;
	public static event Action<TapjoyViewType> viewOpened;
	public static event Action<TapjoyViewType> viewClosed;
	public static event Action showOffersFailed;

	private static bool _connected;
	private static int _points;

	public static void RequestTapjoyConnect(string appID, string secretKey, Dictionary<string, object> flags)
	{
		_connected = true;
		if (connectCallSucceeded != null)
			connectCallSucceeded();
	}

	public static void ShowOffers()
	{
		if (!_connected)
		{
			if (showOffersFailed != null)
				showOffersFailed();
			return;
		}
		if (viewOpened != null)
			viewOpened(TapjoyViewType.OFFERWALL);
		if (viewClosed != null)
			viewClosed(TapjoyViewType.OFFERWALL);
	}

	public static void GetTapPoints()
	{
		if (!_connected)
		{
			if (getTapPointsFailed != null)
				getTapPointsFailed();
			return;
		}
		if (getTapPointsSucceeded != null)
			getTapPointsSucceeded(_points);
	}

	/// <summary>Spends points the balance covers; the success callback gets the balance left.</summary>
	public static void SpendTapPoints(int points)
	{
		if (!_connected || points > _points)
		{
			if (spendTapPointsFailed != null)
				spendTapPointsFailed();
			return;
		}
		_points -= points;
		if (spendTapPointsSucceeded != null)
			spendTapPointsSucceeded(_points);
	}

	/// <summary>Host-facing: the user earns points on the offer wall (on the Tapjoy server).</summary>
	public static void HostEarnPoints(int points)
	{
		_points += points;
	}

	/// <summary>Host-facing: the balance the Tapjoy server holds.</summary>
	public static int hostPoints
	{
		get { return _points; }
	}

	/// <summary>Host-facing: disconnects, empties the balance and forgets the handlers.</summary>
	public static void HostReset()
	{
		_connected = false;
		_points = 0;
		connectCallSucceeded = null; connectCallFailed = null;
		getTapPointsSucceeded = null; getTapPointsFailed = null;
		spendTapPointsSucceeded = null; spendTapPointsFailed = null;
		awardTapPointsSucceeded = null; awardTapPointsFailed = null;
		tapPointsEarned = null;
		getFullScreenAdSucceeded = null; getFullScreenAdFailed = null;
		getDisplayAdSucceeded = null; getDisplayAdFailed = null;
		videoAdStarted = null; videoAdFailed = null; videoAdCompleted = null;
		viewOpened = null; viewClosed = null; showOffersFailed = null;
	}
}

// Stand-in for the GameAnalytics plug-in (GA.API.Design / GA.API.Business). Nothing is sent anywhere:
// each event is kept in GA.API's lists, where the host can read it.
using System.Collections.Generic;

public class GA
{
	public static readonly GA_API API = new GA_API();

	/// <summary>Host-facing: forgets the events sent.</summary>
	public static void HostReset()
	{
		API.Design.events.Clear();
		API.Business.events.Clear();
	}
}

public class GA_API
{
	public readonly GA_Design Design = new GA_Design();
	public readonly GA_Business Business = new GA_Business();
}

public class GA_Design
{
	/// <summary>Host-facing: the design events sent, in order, with their values (0 when none).</summary>
	public readonly List<KeyValuePair<string, float>> events = new List<KeyValuePair<string, float>>();

	public void NewEvent(string eventName)
	{
		NewEvent(eventName, 0f);
	}

	public void NewEvent(string eventName, float eventValue)
	{
		events.Add(new KeyValuePair<string, float>(eventName, eventValue));
	}
}

public class GA_Business
{
	/// <summary>Host-facing: the business events sent, as "eventName currency amount".</summary>
	public readonly List<string> events = new List<string>();

	public void NewEvent(string eventName, string currency, int amount)
	{
		events.Add(eventName + " " + currency + " " + amount);
	}
}

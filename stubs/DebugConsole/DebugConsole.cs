// Stand-in for the DebugConsole plug-in (an in-game log window): it draws nothing, it only keeps
// whether it is shown.
public class DebugConsole
{
	private static DebugConsole _instance;

	public static DebugConsole instance
	{
		get { return _instance ?? (_instance = new DebugConsole()); }
	}

	/// <summary>Host-facing: whether the console window is shown.</summary>
	public bool visible;

	public void Toggle()
	{
		visible = !visible;
	}

	public static void HostReset()
	{
		_instance = null;
	}
}

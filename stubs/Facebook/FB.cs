// Stand-in for the Facebook Unity SDK's FB (plain replacement written from the game's callers): no Facebook here.
public delegate void InitDelegate();

public static class FB
{
	public static void Init(InitDelegate onInitComplete)
	{
		onInitComplete?.Invoke();
	}

	public static void ActivateApp() { }
}

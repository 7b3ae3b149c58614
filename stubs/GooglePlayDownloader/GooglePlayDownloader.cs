// Stand-in for Google's Play OBB downloader plugin (plain replacement written from the game's callers): no expansion storage here.
public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath()
	{
		return null;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB() { }
}

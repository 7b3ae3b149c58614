// Stand-in for UnityEngine's SystemInfo (plain replacement written from the game's callers): reports this machine.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static string deviceModel => "PC";
		public static string deviceUniqueIdentifier => Environment.MachineName;
	}
}

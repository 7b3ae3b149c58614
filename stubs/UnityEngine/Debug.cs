// Stand-in for UnityEngine's Debug (plain replacement written from the game's callers): one line a message on the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(message);
		public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);

		public static void LogException(Exception exception)
		{
			string at = exception.StackTrace?.Split('\n')[0].Trim();
			Console.Out.WriteLine("Exception: " + exception.GetType().FullName + ": " + exception.Message + (at != null ? " (" + at + ")" : ""));
		}
	}
}

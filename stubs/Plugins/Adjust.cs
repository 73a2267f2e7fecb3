// Stand-in for the Adjust SDK (Adjust, com.adjust.sdk.AdjustUtil.LogLevel / AdjustEnvironment).
// Plain: nothing is sent anywhere; the launch and the tracked events are only logged.
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public class AdjustUtil
	{
		public enum LogLevel
		{
			Verbose = 1,
			Debug,
			Info,
			Warn,
			Error,
			Assert,
		}

		public enum AdjustEnvironment
		{
			Sandbox,
			Production,
		}
	}
}

public static class Adjust
{
	public static void appDidLaunch(string appToken, com.adjust.sdk.AdjustUtil.AdjustEnvironment environment, com.adjust.sdk.AdjustUtil.LogLevel logLevel, bool eventBuffering)
	{
		Debug.Log("Adjust: launch (" + environment + ")");
	}

	public static void trackEvent(string eventToken, Dictionary<string, string> parameters = null)
	{
		Debug.Log("Adjust: event " + eventToken);
	}
}

/*
 * Logging entry points whose bodies discard the message.
 */
using UnityEngine;

public class appDebugMenu : sysDebugMenu
{
	public static void Log(string log)
	{
	}

	public static void LogWarning(string log)
	{
	}

	public static void LogError(string log)
	{
	}
}

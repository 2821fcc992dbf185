using UnityEngine;

// The game's log: every line tagged, errors to the error log.
public static class WTLog
{
	public static void Log(object msg)
	{
		Debug.Log("[WT] " + msg);
	}

	public static void LogError(object msg)
	{
		Debug.LogError("[WT] " + msg);
	}

	// a state the game should never reach
	public static void LogCritical(object msg)
	{
		Debug.LogError("[WT][CRITICAL] " + msg);
	}
}

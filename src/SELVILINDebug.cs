/*
 * Wraps UnityEngine.Debug so that every log call is first kept in an in-memory buffer when
 * Constants.storeLog is set, and then reaches the Unity console only in test mode, prefixed with
 * the app tag. The drawing, break and console helpers do nothing outside test mode.
 */
using System;
using UnityEngine;

public class SELVILINDebug {
	static string tag = "[" + Constants.appNameInitial + "]";
	/// <summary>
	/// Null until the first stored entry, so GetStoredLogs returns null before then.
	/// </summary>
	private static string storedLogs;
	private static int storedLogsCount = 0;
	private static int maxStoredLogsCount = 30;
	
	static string getTimestamp() {
		// Uses UTC, so the timestamps do not follow the device's time zone.
		return DateTime.UtcNow.ToString("[yyyy-MM-dd HH:mm:ss] ");
	}

	private static string storeLogs(object log) {
		if (Constants.storeLog) {
			string timestamp = getTimestamp();		
			log = timestamp + log;
			
			// The 31st entry wipes the buffer and becomes its only line, so it holds between 1 and
			// 30 of the newest entries rather than a rolling window.
			if (++storedLogsCount > maxStoredLogsCount) {
				storedLogsCount = 1;
				storedLogs = string.Empty;
			}
			storedLogs = storedLogs + log.ToString() + "\n";
		}
		// Always returns an empty string, and callers ignore the value.
		return string.Empty;
	}

	public static string GetStoredLogs() {
		return storedLogs;
	}

	public static void Log(object obj, UnityEngine.Object context = null) {
		storeLogs(obj);
		if (!Constants.testMode) {
			return;
		}
		
		if (context == null) {
			Debug.Log(tag + obj);
		} else {
			Debug.Log(tag + obj, context);
		}
	}

	public static void LogError(object obj, UnityEngine.Object context = null) {
		storeLogs(obj);
		if (!Constants.testMode) {
			return;
		}
		
		if (context == null) {
			Debug.LogError(tag + obj);
		} else {
			Debug.LogError(tag + obj, context);
		}
	}

	public static void LogWarning(object obj, UnityEngine.Object context = null) {
		storeLogs(obj);
		if (!Constants.testMode) {
			return;
		}
		
		if (context == null) {
			Debug.LogWarning(tag + obj);
		} else {
			Debug.LogWarning(tag + obj, context);
		}
	}

	public static void LogException(Exception exception, UnityEngine.Object context = null) {
		// Only the exception message is stored, without the stack trace.
		storeLogs(exception.Message);
		if (!Constants.testMode) {
			return;
		}
		
		Debug.LogException(exception, context);
	}

	/// <summary>
	/// <para>Whether the Developer Console is automatically opened when an error or assert is logged.</para>
	/// </summary>
	public static bool developerConsoleVisible
	{
		get { return Debug.developerConsoleVisible; }
		set { Debug.developerConsoleVisible = value; }
	}
	
	/// <summary>
	/// <para>Is this a development build?</para>
	/// </summary>
	public static bool isDebugBuild
	{
		get { return Debug.isDebugBuild; }
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color? color = null, float duration = 0, bool depthTest = true) {
		if (!Constants.testMode) {
			return;
		}
		// A nullable Color lets a missing colour default to white.
		Color newColor = color == null ? Color.white : (Color) color;
		Debug.DrawLine(start, end, newColor, duration, depthTest);
	}

	public static void DrawRay(Vector3 start, Vector3 dir, Color? color = null, float duration = 0, bool depthTest = true) {
		if (!Constants.testMode) {
			return;
		}
		Color newColor = color == null ? Color.white : (Color) color;
		Debug.DrawRay(start, dir, newColor, duration, depthTest);
	}

	public static void Break() {
		if (!Constants.testMode) {
			return;
		}
		Debug.Break();
	}
	
	public static void DebugBreak() {
		if (!Constants.testMode) {
			return;
		}
		Debug.DebugBreak();
	}
	
	public static void ClearDeveloperConsole() {
		if (!Constants.testMode) {
			return;
		}
		Debug.ClearDeveloperConsole();
	}
}

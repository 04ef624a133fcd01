// Stand-in for the Flurry Android analytics plug-in (global FlurryAndroid): sends nothing; keeps the last logged event name.
using System.Collections.Generic;

public static class FlurryAndroid
{
	/// <summary>
	/// Name of the last event passed to logEvent, so a test can see that an event went through.
	/// </summary>
	public static string LastEvent { get; private set; }

	public static void setContinueSessionMillis(long milliseconds)
	{
	}

	public static void setLogEnabled(bool enabled)
	{
	}

	public static void setUserID(string userId)
	{
	}

	public static void onStartSession(string apiKey, bool isIntentEnabled, bool isDebugEnabled)
	{
	}

	public static void onEndSession()
	{
	}

	public static void logEvent(string eventName, bool isTimed)
	{
		LastEvent = eventName;
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		LastEvent = eventName;
	}

	public static void endTimedEvent(string eventName)
	{
	}

	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
	}
}

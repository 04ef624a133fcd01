// Stand-in for the AppsFlyer analytics plug-in (global AppsFlyer): sends nothing; keeps the last tracked event name.
using System.Collections.Generic;

public static class AppsFlyer
{
	/// <summary>
	/// Name of the last event passed to trackEvent or trackRichEvent, so a test can see that an event went through.
	/// </summary>
	public static string LastEvent { get; private set; }

	public static void setAppsFlyerKey(string key)
	{
	}

	public static void setAppID(string appId)
	{
	}

	public static void init(string devKey)
	{
	}

	public static void setIsSandbox(bool isSandbox)
	{
	}

	public static void setIsDebug(bool isDebug)
	{
	}

	public static void setCustomerUserID(string userId)
	{
	}

	public static void createValidateInAppListener(string objectName, string successMethod, string failureMethod)
	{
	}

	public static void loadConversionData(string objectName, string successMethod, string failureMethod)
	{
	}

	public static void getConversionData()
	{
	}

	/// <summary>
	/// No install was ever attributed here, so the id is empty.
	/// </summary>
	public static string getAppsFlyerId()
	{
		return string.Empty;
	}

	public static void trackAppLaunch()
	{
	}

	public static void trackEvent(string eventName, string eventValue)
	{
		LastEvent = eventName;
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		LastEvent = eventName;
	}
}

// Stand-in for the Google Play OBB downloader plug-in (global GooglePlayDownloader): finds expansion files on disk, downloads nothing.
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	private const int VersionCode = 1;

	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// The expansion folder: env var OBB_PATH, else persistentDataPath/obb.
	/// </summary>
	public static string GetExpansionFilePath()
	{
		var path = Environment.GetEnvironmentVariable("OBB_PATH");
		return !string.IsNullOrEmpty(path) ? path : Path.Combine(Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return GetOBBPath(expansionFilePath, "main");
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return GetOBBPath(expansionFilePath, "patch");
	}

	/// <summary>
	/// Google Play's naming, e.g. "main.1.com.company.game.obb"; null when the file is not there.
	/// </summary>
	private static string GetOBBPath(string expansionFilePath, string prefix)
	{
		if (string.IsNullOrEmpty(expansionFilePath))
		{
			return null;
		}
		var file = Path.Combine(expansionFilePath, string.Format("{0}.{1}.{2}.obb", prefix, VersionCode, Application.identifier));
		return File.Exists(file) ? file : null;
	}

	/// <summary>
	/// No download service exists here, so no fetch starts.
	/// </summary>
	public static bool FetchOBB()
	{
		return false;
	}
}

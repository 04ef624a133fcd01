/*
 * Thin wrappers over System.IO for the download cache. The calls that delete, read or write go
 * through Try, which catches any exception, logs it as a warning with the action and path, and
 * returns false. WriteToFileAsync does its work on a background thread and passes the result back
 * through EventSender's main-thread queue.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityLibrary.Additions;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// File access for the download cache; failures are logged and returned as false.
	/// </summary>
	public static class FileHelper
	{
		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public static bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public static string FileDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public static string[] GetDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}

		public static string[] GetFileSystemEntries(string path)
		{
			return Directory.GetFileSystemEntries(path);
		}

		public static bool DeleteFile(string path)
		{
			// A missing file returns false without a warning, the same result as a failed delete.
			return File.Exists(path) && Try("delete file", path, () => File.Delete(path));
		}

		/// <summary>
		/// Deletes an empty directory only.
		/// </summary>
		public static bool DeleteDirectory(string path)
		{
			// The false argument makes Directory.Delete throw for a non-empty directory, and Try
			// turns that into a logged false.
			return Try("delete directory", path, () => Directory.Delete(path, false));
		}

		public static bool ReadFromFile(string path, out byte[] data)
		{
			byte[] read = null;
			// The lambda assigns a local because an out parameter cannot be captured, so data
			// stays null when reading fails.
			var ok = Try("read", path, () => read = File.ReadAllBytes(path));
			data = read;
			return ok;
		}

		/// <summary>
		/// Writes on a worker thread (returned); onFinish gets the result on the main thread.
		/// </summary>
		public static Thread WriteToFileAsync(string path, byte[] data, bool createDirectory, Action<bool> onFinish)
		{
			// Set up before the thread starts, because the worker posts onFinish through this
			// queue.
			EventSender.InitMainThreadEvents();
			var thread = new Thread(() =>
			{
				var ok = Try("write", path, () =>
				{
					if (createDirectory)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(path));
					}
					File.WriteAllBytes(path, data);
				});
				EventSender.SendMainThreadEvent(onFinish, ok);
			});
			// A background thread does not keep the process alive, so a write still running at
			// exit can be cut off.
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		private static bool Try(string action, string path, Action body)
		{
			try
			{
				body();
				return true;
			}
			catch (Exception ex)
			{
				Debug.LogWarningFormat("FileHelper failed to {0} '{1}' due to error: '{2}'", action, path, ex.Message);
				return false;
			}
		}
	}
}

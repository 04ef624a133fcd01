// Stand-in for BASS audio (Un4seen.Bass.Bass): no sound device and no stream can be opened here, so every stream call fails with BASS's error codes.
using System;

namespace Un4seen.Bass
{
	public static class Bass
	{
		private static bool isInitialized;
		private static float volume = 1f;
		[ThreadStatic]
		private static BASSError lastError;

		private static bool Answer(bool ok, BASSError error)
		{
			lastError = ok ? BASSError.BASS_OK : error;
			return ok;
		}

		public static BASSError BASS_ErrorGetCode()
		{
			return lastError;
		}

		public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
		{
			isInitialized = true;
			return Answer(true, BASSError.BASS_OK);
		}

		public static bool BASS_Free()
		{
			var ok = isInitialized;
			isInitialized = false;
			return Answer(ok, BASSError.BASS_ERROR_INIT);
		}

		public static bool BASS_SetConfig(BASSConfig option, int newvalue)
		{
			return Answer(true, BASSError.BASS_OK);
		}

		/// <summary>
		/// No plug-in file can be loaded, so the handle is 0.
		/// </summary>
		public static int BASS_PluginLoad(string file)
		{
			Answer(false, BASSError.BASS_ERROR_FILEOPEN);
			return 0;
		}

		/// <summary>
		/// The stream cannot be opened: the handle is 0 and the error is BASS_ERROR_FILEOPEN.
		/// </summary>
		public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
		{
			Answer(false, isInitialized ? BASSError.BASS_ERROR_FILEOPEN : BASSError.BASS_ERROR_INIT);
			return 0;
		}

		public static long BASS_StreamGetFilePosition(int handle, BASSStreamFilePosition mode)
		{
			Answer(false, BASSError.BASS_ERROR_HANDLE);
			return -1;
		}

		public static bool BASS_StreamFree(int handle)
		{
			return Answer(false, BASSError.BASS_ERROR_HANDLE);
		}

		public static bool BASS_ChannelPlay(int handle, bool restart)
		{
			return Answer(false, BASSError.BASS_ERROR_HANDLE);
		}

		public static bool BASS_ChannelStop(int handle)
		{
			return Answer(false, BASSError.BASS_ERROR_HANDLE);
		}

		public static bool BASS_ChannelGetInfo(int handle, BASS_CHANNELINFO info)
		{
			return Answer(false, BASSError.BASS_ERROR_HANDLE);
		}

		public static float BASS_GetVolume()
		{
			return Answer(isInitialized, BASSError.BASS_ERROR_INIT) ? volume : -1f;
		}

		public static bool BASS_SetVolume(float value)
		{
			if (!Answer(isInitialized, BASSError.BASS_ERROR_INIT))
			{
				return false;
			}
			volume = value;
			return true;
		}
	}
}

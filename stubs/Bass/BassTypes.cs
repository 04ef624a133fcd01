// Stand-in for BASS audio's (Un4seen.Bass) registration, channel info, callback and enum types.
using System;

namespace Un4seen.Bass
{
	public static class BassNet
	{
		/// <summary>
		/// Does nothing here; Bass.Net's own call registers the library with this email and key.
		/// </summary>
		public static void Registration(string eMail, string registrationKey)
		{
		}
	}

	public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

	public class BASS_CHANNELINFO
	{
		public int freq;
		public int chans;
		public BASSFlag flags;

		public override string ToString()
		{
			return string.Format("{0}Hz, {1} chans, {2}", freq, chans, flags);
		}
	}

	[Flags]
	public enum BASSFlag
	{
		BASS_DEFAULT
	}

	public enum BASSInit
	{
		BASS_DEVICE_DEFAULT
	}

	public enum BASSConfig
	{
		BASS_CONFIG_NET_PLAYLIST
	}

	public enum BASSStreamFilePosition
	{
		BASS_FILEPOS_HLS_SEGMENT
	}

	public enum BASSError
	{
		BASS_OK,
		BASS_ERROR_FILEOPEN,
		BASS_ERROR_HANDLE,
		BASS_ERROR_INIT
	}
}

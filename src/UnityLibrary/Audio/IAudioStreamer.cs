/*
 * Defines a streaming audio player and the states it reports. Init takes an eMail and
 * registrationKey, Play starts a URL, Stop halts, and Free releases it, and each
 * AudioStreamerState change goes through StateChanged.
 */
using System;

namespace UnityLibrary.Audio
{
    public enum AudioStreamerState
    {
        Unavailable,
        Waiting,
        Buffering,
        Playing,
        /// <summary>
        /// Kept apart from Unavailable so listeners can tell failed playback from a streamer that
        /// cannot be used.
        /// </summary>
        PlayingFailed
    }

    public interface IAudioStreamer
    {
        event Action<AudioStreamerState> StateChanged;

        bool Init(string eMail, string registrationKey);
        bool Play(string url);
        void Stop();
        bool Free();

        float Volume { get; set; }
        string ChannelInfo { get; }

        bool IsPlaying { get; }
        bool IsInitialized { get; }
        bool IsAvailable { get; }
        AudioStreamerState State { get; }
    }
}

/*
 * An effect that can be played and stopped and reports its Duration.
 */
namespace UnityLibrary.Effects
{
    public interface IEffect
    {
        float Duration { get; }

        void Play();
        void Stop();
    }
}

/*
 * Records an Animator's motion with Unity's built-in recorder while sampling its root position
 * each frame, then replays it at a chosen speed. StartRecording clears old samples and begins both
 * recordings; Update adds one position with Time.time per frame while recording; StopRecording
 * ends them and returns the recorded length in seconds. Replay runs a coroutine that steps the
 * playback time and moves the root to the position interpolated from the samples, then deactivates
 * the animator's GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace UnityLibrary.Animations
{
    public class AnimationRecorder : OptimizedMonoBehaviour
    {
        [SerializeField]
        private Animator animator;
        private bool recordingStareted = false;
        private PositionRecorder positionRecorder = new PositionRecorder();

        //
        // MonoBehaviour implementation
        //
        private void Awake()
        {
            this.Check("animator", animator != null, LogType.Warning);
        }

        private void Update()
        {
            if (recordingStareted)
                positionRecorder.AddPosition(animator.rootPosition, Time.time);
        }

        public void StartRecording()
        {
            if (animator != null)
            {
                positionRecorder.ClearData();
                recordingStareted = true;
                animator.StartRecording(0);
            }
        }
        public float StopRecording()
        {
            if (animator != null)
            {
                recordingStareted = false;
                animator.StopRecording();
                float startTime = animator.recorderStartTime;
                float stopTime = animator.recorderStopTime;
                float fullTime = stopTime - startTime;
                return fullTime;
            }
            return 0;
        }

        public void Replay(float timeScale)
        {
            if (animator != null)
                StartCoroutine(DoReplaySlowMotion(timeScale));
        }

        IEnumerator DoReplaySlowMotion(float timeScale)
        {
            animator.StartPlayback();
            float startTime = animator.recorderStartTime;
            float stopTime = animator.recorderStopTime;
            float fullTime = stopTime - startTime;
            // Each frame advances by deltaTime scaled by timeScale, so 0.5 makes the replay take
            // twice the recorded length.
            for (float t = startTime; t < stopTime; t += Time.deltaTime * timeScale)
            {
                animator.playbackTime = t;
                // The ratio maps the recorder's time span onto the span covered by the sampled
                // positions.
                animator.rootPosition = positionRecorder.GetPosition((t - startTime) / fullTime);
                yield return new WaitForEndOfFrame();
            }
            animator.StopPlayback();
            animator.gameObject.SetActive(false);
        }

        private class PositionRecorder
        {
            private int current;
            private List<Vector3> positions = new List<Vector3>();
            private List<float> times = new List<float>();

            public void AddPosition(Vector3 position, float time)
            {
                positions.Add(position);
                times.Add(time);
            }
            public void ClearData()
            {
                positions.Clear();
                times.Clear();
                Reset();
            }

            public void Reset()
            {
                current = 0;
            }

            /// <summary>
            /// Needs at least two samples, since it reads the sample after the cursor. The cursor
            /// only moves forward, so ratios must not decrease between calls unless Reset is
            /// called; e.g. times 0, 1, 2 and ratio 0.75 give t = 1.5, the scan stops at index 2,
            /// and the result is halfway between the second and third positions.
            /// </summary>
            public Vector3 GetPosition(float ratio)
            {
                if (ratio < 0)
                    ratio = 0;
                if (ratio > 1)
                    ratio = 1;
                float startTime = times[0];
                float stopTime = times[times.Count - 1];
                float fullTime = stopTime - startTime;

                float t = ratio * fullTime + startTime;
                for (int i = current + 1; i < times.Count; i++)
                    if (t < times[i])
                    {
                        current = i - 1;
                        break;
                    }

                return Vector3.Lerp(positions[current], positions[current + 1], (t - times[current]) / (times[current + 1] - times[current]));
            }
        }
    }
}

/*
 * A map pin that shows a country flag for its races, plays an effect when selected or clicked, and
 * tints its mesh by how soon the earliest of its races starts. The manager calls Show with the
 * races at the pin's location and Hide when the pin is surplus. Show restarts a coroutine that
 * steps through the serialized colour thresholds as the start approaches, and clicks reach the
 * manager through OnClick and the Clicked event.
 */
using System.Linq;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityEngine;
using UnityLibrary.Effects;
using UnityLibrary.Network;

namespace BelnoRix.AroundTheWorld
{
    public class AWLocationPinView : strange.extensions.mediation.impl.View
    {
        [SerializeField]
        private Effect selectedEffect;

        [SerializeField]
        private MeshRenderer meshRenderer;

        [SerializeField]
        private AWCountryFlagView awCountryFlagView;

        private State state;
        public event System.Action<AWLocationPinView> Clicked;

        public void Show(State state, System.Collections.Generic.IEnumerable<IRaceInfo> races, IDateTimeProvider dateTimeProvider)
        {
            gameObject.SetActive(true);
            DateTimeProvider = dateTimeProvider;

            // The effect is started or stopped only on a state change; Hide resets state to
            // Undefined, so the next Show always applies it.
            if (this.state != state)
            {
                this.state = state;

                if (selectedEffect != null)
                {
                    if (state == State.Selected)
                    {
                        selectedEffect.Play();
                    }
                    else
                    {
                        selectedEffect.Stop();
                    }
                }
            }

            // The races are replaced, not appended, so a reused pin reflects only its current
            // location.
            raceList.Clear();
            raceList.AddRange(races);

            UpdateView();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            state = State.Undefined;

            if (selectedEffect != null)
            {
                selectedEffect.Stop();
            }

            if (awCountryFlagView != null)
            {
                awCountryFlagView.Hide();
            }

            raceList.Clear();
        }

        protected override void Awake()
        {
            base.Awake();

            this.Check("meshRenderer", meshRenderer != null, LogType.Warning);
            this.Check("selectedEffect", selectedEffect != null, LogType.Warning);
            this.Check("awCountryFlagView", awCountryFlagView != null, LogType.Warning);
        }

        private void UpdateView()
        {
            if (awCountryFlagView != null)
            {
                var raceInfo = raceList.FirstOrDefault();
                // With an empty race list the flag is shown with "-1" in place of a country id.
                awCountryFlagView.Show(raceInfo != null ? raceInfo.CountryId : "-1");
            }

            // Stopping first keeps a single colour loop running per pin.
            StopAllCoroutines();
            StartCoroutine(UpdateColor());
        }

        /// <summary>
        /// Sets the colour for the remaining time, then waits until the countdown reaches the next
        /// lower threshold. E.g. with thresholds 120, 60 and 0 and a start 90 s away, the pin uses
        /// the 120 colour and waits 30 s; at 60 s it uses the 60 colour and waits 60 s; at 0 it
        /// uses the 0 colour and ends.
        /// </summary>
        private System.Collections.IEnumerator UpdateColor()
        {
            while (true)
            {
                IRaceInfo nearestRaceInfo = null;

                foreach (var raceInfo in raceList)
                {
                    if (nearestRaceInfo == null
                        || raceInfo.StartTime < nearestRaceInfo.StartTime)
                    {
                        nearestRaceInfo = raceInfo;
                    }
                }

                ColorMapping currentMapping = null;
                ColorMapping followingMapping = null;
                double followingColorUpdateDelay = 0;

                if (nearestRaceInfo != null)
                {
                    // Seconds until the earliest start; negative once that race has started.
                    double deltaTime = (nearestRaceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds;

                    foreach (var cm in colorMap)
                    {
                        // currentMapping ends up as the smallest threshold at or above the
                        // remaining time; if every threshold is below it, defaultColor is used.
                        if (cm.Time >= deltaTime)
                        {
                            if (currentMapping == null || cm.Time < currentMapping.Time)
                            {
                                currentMapping = cm;
                            }
                        }
                    }

                    foreach (var cm in colorMap)
                    {
                        // followingMapping is the largest threshold below the remaining time, the
                        // next one the countdown will reach.
                        if (cm.Time < deltaTime)
                        {
                            if (followingMapping == null || cm.Time > followingMapping.Time)
                            {
                                followingMapping = cm;
                            }
                        }
                    }

                    if (followingMapping != null)
                    {
                        followingColorUpdateDelay = deltaTime - followingMapping.Time;
                    }
                }

                SetColorFor(meshRenderer, currentMapping != null ? currentMapping.Color : defaultColor);

                // The loop ends when no threshold lies ahead or the pin has no races.
                if (followingColorUpdateDelay <= 0)
                {
                    break;
                }

                yield return new WaitForSeconds((float)followingColorUpdateDelay);
            }
        }

        /// <summary>
        /// The colour is set only when the renderer exists and its material exposes the configured
        /// property.
        /// </summary>
        private void SetColorFor(MeshRenderer mesh, Color color)
        {
            if (mesh
                && mesh.material != null
                && mesh.material.HasProperty(colorParameterName))
            {
                mesh.material.SetColor(colorParameterName, color);
            }
        }

        /// <summary>
        /// Plays the effect without changing the stored state, then notifies listeners.
        /// </summary>
        public void OnClick()
        {
            if (selectedEffect != null)
            {
                selectedEffect.Play();
            }

            EventSender.SendEvent(Clicked, this);
        }

        public enum State
        {
            Undefined,
            Selected,
            Unselected
        }

        [System.Serializable]
        private class ColorMapping
        {
            /// <summary>
            /// Seconds before the start from which Color applies, until a smaller threshold is
            /// reached.
            /// </summary>
            public float Time = 120;
            public Color Color = Color.white;
        }

        [SerializeField]
        private System.Collections.Generic.List<ColorMapping> colorMap = new System.Collections.Generic.List<ColorMapping>();

        [SerializeField]
        private Color defaultColor = Color.white;

        /// <summary>
        /// Name of the shader colour property that SetColorFor writes.
        /// </summary>
        [SerializeField]
        private string colorParameterName = "_pinColor";

        /// <summary>
        /// Also overwritten on every Show call with the provider the manager passes.
        /// </summary>
        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        private readonly System.Collections.Generic.List<IRaceInfo> raceList = new System.Collections.Generic.List<IRaceInfo>();
    }
}

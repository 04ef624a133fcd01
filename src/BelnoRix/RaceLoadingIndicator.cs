/*
 * Shows the required ProgressIndicator for the current race's event type. It also labels the
 * indicator with a display name for the current bet type; both values are read from the static
 * RaceContextData. Awake caches the indicator and sets the label once, and OnEnable and Start both
 * call ShowIndicator.
 */
namespace BelnoRix
{
    using System.Collections.Generic;
    using System.Linq;
    using Gui;
    using UnityEngine;
    using UnityLibrary.Additions;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers.NGUI;

    [RequireComponent(typeof(ProgressIndicator))]
    public class RaceLoadingIndicator : MonoBehaviour
    {
        [SerializeField]
        private List<BetTypeNameMapping> betTypeNameMap = new List<BetTypeNameMapping>();

        [SerializeField]
        private UILabel betTypeLabel;

        private ProgressIndicator progressIndicator;

        protected void Awake()
        {
            this.progressIndicator = this.GetComponent<ProgressIndicator>();
            this.Check("progressIndicator", this.progressIndicator != null, LogType.Warning);

            if (this.betTypeLabel != null)
            {
                // The first entry whose key matches the current bet type is used. With no match or
                // an empty value, the label keeps its authored text.
                BetTypeNameMapping mapping =
                    this.betTypeNameMap.FirstOrDefault(m => m.Key == RaceContextData.betType);

                if (mapping != null
                    && !string.IsNullOrEmpty(mapping.Value))
                {
                    this.betTypeLabel.SetLabel(mapping.Value);
                }
            }
        }

        private void OnEnable()
        {
            this.ShowIndicator();
        }

        protected void Start()
        {
            // On first activation Unity calls OnEnable before Start, so ShowIndicator runs twice.
            // Later re-enables call it only through OnEnable.
            this.ShowIndicator();
        }

        private void ShowIndicator()
        {
            if (this.progressIndicator != null)
            {
                // A null event key falls back to SportEventType.Undefined.
                this.progressIndicator.Show(
                    RaceContextData.eventKey != null
                        ? RaceContextData.eventKey.EventType
                        : SportEventType.Undefined);
            }
        }

        /// <summary>
        /// A concrete non-generic subclass marked serializable, so Unity can serialize the mapping
        /// list and show it in the inspector.
        /// </summary>
        [System.Serializable]
        private class BetTypeNameMapping : UnityKeyValuePair<BetType, string>
        {
        }
    }
}

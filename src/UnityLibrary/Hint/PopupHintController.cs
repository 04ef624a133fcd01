/*
 * Holds the registered hints, picks the one to show and keeps the list of finished hint uids as
 * JSON in player prefs under finishedHintsIds. Every change to the hint list, the active groups or
 * the enabled flag runs UpdateHints, which deactivates the old active hint and activates the new
 * winner. Nothing can be shown until IsEnabled is set to true, which loads the stored list and
 * raises Restarted so hints re-register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Serialization;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace UnityLibrary.Hint
{
    public abstract class PopupHintController<T> : MonoBehaviourSingletone<T>, IPopupHintController
        where T : MonoBehaviour
    {
        public event Action Restarted;

        private const string FinishedHintsIdsName = "finishedHintsIds";

        private List<IPopupHint> hints = new List<IPopupHint>();
        private IPopupHint activeHint;
        private List<string> finishedHintsIdList = new List<string>();

        private bool isEnabled;

        private List<string> activeGroups = new List<string>();

        #region MonoBehaviour

        protected virtual void Awake()
        {
        }

        #endregion

        #region IPopupHintController

        /// <summary>
        /// A hint can be shown only while the controller is enabled and when its non-empty uid is
        /// not in the finished list.
        /// </summary>
        public bool CanHintBeShown(IPopupHint hint)
        {
            if (!IsEnabled || hint == null || string.IsNullOrEmpty(hint.Uid))
                return false;

            return !finishedHintsIdList.Contains(hint.Uid);
        }

        public void AddHint(IPopupHint hint)
        {
            // Ignored while disabled, for null, or for a hint already in the list.
            if (!IsEnabled || hint == null || hints.Contains(hint))
                return;

            hints.Add(hint);

            if (!CanHintBeShown(hint))
            {
                finishedHintsIdList.Add(hint.Uid);
                string finishedHintsJson;
                JsonSerializer.Serialize(finishedHintsIdList, out finishedHintsJson);
                PlayerPrefsManager.SetString(FinishedHintsIdsName, finishedHintsJson);
            }
            UpdateHints();
        }

        public void RemoveHint(IPopupHint hint)
        {
            if (hint == null || !hints.Contains(hint))
                return;

            // The active hint is deactivated before it is removed, so its popup closes.
            if (activeHint == hint)
            {
                activeHint.Deactivate();
                activeHint = null;
            }

            hints.Remove(hint);
            UpdateHints();
        }

        public void BlockHint(IPopupHint hint)
        {
            if (hint == null || string.IsNullOrEmpty(hint.Uid))
            {
                Debug.LogFormat("PopupHintController failed to block hint");
                return;
            }
                
            // Only a hint not yet finished is recorded and saved. Other hints with the same uid
            // are removed by iterating a copied list, since RemoveHint changes hints during the
            // loop.
            if (CanHintBeShown(hint))
            {
                finishedHintsIdList.Add(hint.Uid);
                string finishedHintsJson;
                JsonSerializer.Serialize(finishedHintsIdList, out finishedHintsJson);
                PlayerPrefsManager.SetString(FinishedHintsIdsName, finishedHintsJson);

                var hintsToRemove = hints.Where(h => h != hint && h.Uid == hint.Uid);
                if (hintsToRemove.Any())
                {
                    foreach (var hintToRemove in hintsToRemove.ToList())
                        RemoveHint(hintToRemove);
                }
            }

            // The hint itself is removed even when its uid was already finished.
            RemoveHint(hint);
        }

        private bool IsHintTagActive(IPopupHint hint)
        {
            // Untagged hints always pass; tagged ones need at least one tag in activeGroups, so
            // none of them pass while no group is active.
            return hint == null ||
                hint.Tags == null ||
                !hint.Tags.Any() ||
                (activeGroups.Any() && hint.Tags.Any(t => activeGroups.Contains(t)));
        }

        private void UpdateHints()
        {
            IPopupHint topPriorityHint = null;

            if (IsEnabled)
            {
                foreach (var hint in hints)
                {
                    if (hint == null)
                        continue;
                    // Picks the highest priority among hints with an active tag. Only a strictly
                    // greater priority replaces the current pick, so ties go to the earliest
                    // registered: priorities 2, 5, 5 with all tags active choose the first 5.
                    if (topPriorityHint == null || hint.Priority > topPriorityHint.Priority)
                    {
                        if (IsHintTagActive(hint))
                            topPriorityHint = hint;
                    }
                }
            }

            // Switches only when the winner changed; a null winner just deactivates the current
            // hint.
            if (topPriorityHint == null || topPriorityHint != activeHint)
            {
                if (activeHint != null)
                    activeHint.Deactivate();

                activeHint = topPriorityHint;
                if (activeHint != null)
                    activeHint.Activate();
            }
        }

        /// <summary>
        /// Adding a group that is already active, or removing one that is absent, does not rerun
        /// UpdateHints.
        /// </summary>
        protected void SetGroupActivity(string group, bool isActive)
        {
            if (string.IsNullOrEmpty(group))
                return;

            if (isActive)
            {
                if (!activeGroups.Contains(group))
                {
                    activeGroups.Add(group);
                    UpdateHints();
                }
            }
            else if (activeGroups.Contains(group))
            {
                activeGroups.Remove(group);
                UpdateHints();
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Setting the same value does nothing, so Restarted fires only on a real switch to
                // enabled.
                if (isEnabled == value)
                    return;

                // Disabling writes the emptied list back, which clears the stored finished uids;
                // enabling reloads them from player prefs.
                finishedHintsIdList.Clear();

                if (!value)
                {
                    string finishedHintsJson;
                    JsonSerializer.Serialize(finishedHintsIdList, out finishedHintsJson);
                    PlayerPrefsManager.SetString(FinishedHintsIdsName, finishedHintsJson);
                }
                else
                {
                    var finishedHintsJson = PlayerPrefsManager.GetString(FinishedHintsIdsName, string.Empty);
                    if (!string.IsNullOrEmpty(finishedHintsJson))
                        finishedHintsIdList = JsonSerializer.Deserialize<string[]>(finishedHintsJson).ToList();
                }

                isEnabled = value;
                // With the flag off, UpdateHints finds no winner and deactivates the current hint.
                UpdateHints();

                // Restarted lets hints re-register now that CanHintBeShown can return true.
                if (isEnabled)
                    EventSender.SendEvent(Restarted);
            }
        }

        #endregion
    }
}

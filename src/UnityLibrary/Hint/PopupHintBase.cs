/*
 * Base for hints that register with an IPopupHintController and are shown as a popup through the
 * HintPopupView singleton. The controller picks which registered hint is active and calls Activate
 * and Deactivate on it. Subclasses supply Target, Controller and UpdateRegistration, and call
 * TryToRegister, Unregister, UpdateView and Finish. isRegistered is set by TryToRegister and
 * cleared by Unregister, and hintPopupId is -1 while no popup is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using BelnoRix.Gui;

namespace UnityLibrary.Hint
{
    public abstract class PopupHintBase : MonoBehaviour, IPopupHint
    {
        /// <summary>
        /// Key under which the controller records this hint as finished; an empty uid makes
        /// CanHintBeShown return false.
        /// </summary>
        [SerializeField]
        protected string uid;

        /// <summary>
        /// When several registered hints compete, the higher value wins.
        /// </summary>
        [SerializeField]
        private int priority;

        [SerializeField]
        protected string text;

        /// <summary>
        /// Group tags: an empty list shows in any group, otherwise at least one tag must match an
        /// active controller group.
        /// </summary>
        [SerializeField]
        protected List<string> tags = new List<string>();

        /// <summary>
        /// When true, Finish works only while the hint is activated.
        /// </summary>
        [SerializeField]
        protected bool finishIfActiveOnly = true;

        protected bool isActivated;
        protected bool isRegistered;

        private int hintPopupId = -1;

        #region Virtual

        protected abstract Transform Target { get; }
        protected abstract IPopupHintController Controller { get; }
        protected abstract void UpdateRegistration();

        #endregion

        public int Priority { get { return priority; } }
        public string Uid { get { return uid; } }

        public IEnumerable<string> Tags
        {
            get { return tags; }
        }

        protected virtual void Awake()
        {
            this.Check("uid", !string.IsNullOrEmpty(uid), LogType.Warning);
            this.Check("text", !string.IsNullOrEmpty(text), LogType.Warning);

            // When the controller is enabled again it raises Restarted, and the hint then
            // re-checks its registration.
            if (this.Check("Controller", Controller != null, LogType.Warning))
                Controller.Restarted += OnControllerRestarted;
        }

        protected virtual void OnDestroy()
        {
            if (Controller != null)
                Controller.Restarted -= OnControllerRestarted;
        }

        private void OnControllerRestarted()
        {
            UpdateRegistration();
        }

        protected virtual string Text
        {
            get { return text; }
        }

        public virtual void Activate()
        {
            isActivated = true;
            // The popup id from the view is kept so that UpdateView and Deactivate address this
            // popup.
            hintPopupId = MonoBehaviourSingletone<HintPopupView>.Instance.Show(text, Target);
        }

        protected void UpdateView()
        {
            // Updates only a shown popup; target changes made while inactive are used at the next
            // Activate.
            if (!isActivated || hintPopupId == -1)
                return;
            MonoBehaviourSingletone<HintPopupView>.Instance.UpdateFor(hintPopupId, text, Target);
        }

        public virtual void Deactivate()
        {
            isActivated = false;
            if (hintPopupId != -1)
            {
                MonoBehaviourSingletone<HintPopupView>.Instance.HideFor(hintPopupId);
                hintPopupId = -1;
            }
        }

        protected void Finish()
        {
            if (finishIfActiveOnly && !isActivated)
            {
                Debug.LogWarning("PopupHintBase failed to become finished due to it is not activated");
                return;
            }

            // BlockHint marks the uid as finished and removes every registered hint that shares
            // it.
            if (isRegistered)
                Controller.BlockHint(this);
        }

        protected bool TryToRegister()
        {
            // Registering twice does nothing and still reports success.
            if (isRegistered)
                return true;

            if (!Controller.CanHintBeShown(this))
                return false;

            isRegistered = true;
            Controller.AddHint(this);
            return true;
        }

        protected virtual bool Unregister()
        {
            if (!isRegistered)
                return false;

            isRegistered = false;
            Controller.RemoveHint(this);
            return true;
        }
    }
}

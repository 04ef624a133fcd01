/*
 * Sets up the scene for one tutorial step. On activation it fills prompt textures, shows and hides
 * configured objects, and can move itself under a given parent; deactivation reverses all of this
 * and restores the previous parent. Activate and DeActivate wrap ActivateBase and DeactivateBase
 * and raise Activated or Deactivated only on a real state change, so subclasses can override the
 * public methods and choose when events fire. The step-finished callback registered on activation
 * is invoked by FinishStep and removed on deactivation, so the same delegate must be passed to
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Tutorial {

    public abstract class TutorialObject : MonoBehaviour, ITutorialObject {
        /// <summary>
        /// Pairs a texture with the NGUI widget that shows it while the step is active.
        /// </summary>
        [Serializable]
        private class Prompt {

            #region Serialized Fields

            [SerializeField]
            private UITexture uiTexture;
            [SerializeField]
            private Texture texture;

            #endregion

            #region Properties

            public UITexture UiTexture {
                get { return uiTexture; }
            }

            public Texture Texture {
                get { return texture; }
            }

            #endregion

        }


        #region Serialized Fields

        [SerializeField]
        private List<Prompt> prompts = new List<Prompt>();

        [SerializeField]
        private List<GameObject> showObjects = new List<GameObject>();

        [SerializeField]
        private List<GameObject> hideObjects = new List<GameObject>();

        #endregion

        #region Events

        public event Action<ITutorialObject> Activated;
        public event Action<ITutorialObject> Deactivated;
        /// <summary>
        /// Holds the callbacks added in ActivateBase; FinishStep sends to them.
        /// </summary>
        protected event Action StepFinished;

        #endregion

        #region Overrides

        public virtual void Activate(Transform newParent, Action stepFinished) {

            if (ActivateBase(newParent, stepFinished))
                EmitActivated();
        }

        protected virtual bool ActivateBase(Transform newParent, Action stepFinished) {

            // The activated flag makes a repeated activation a logged no-op that returns false, so
            // no event is raised.
            if (activated) {
                Debug.LogWarning("TutorialObject already activated", this);
                return false;
            }

            Show();
            SetParent(newParent);
            StepFinished += stepFinished;

            activated = true;
            return true;
        }

        public virtual void DeActivate(Action stepFinished) {

            if (DeactivateBase(stepFinished))
                EmitDeactivated();
        }

        protected void EmitActivated() {
            EventSender.SendEvent<ITutorialObject>(Activated, this);
        }

        protected void EmitDeactivated() {
            EventSender.SendEvent<ITutorialObject>(Deactivated, this);
        }

        protected virtual bool DeactivateBase(Action stepFinished) {

            if (!activated) {
                Debug.LogWarning("TutorialObject already deactivated");
                return false;
            }

            Hide();
            SetInitParent();
            StepFinished -= stepFinished;

            activated = false;
            return true;
        }

        protected virtual void Awake() {
            // Only logs warnings; the step still runs with incomplete prompt or object lists.
            this.Check("prompts", !prompts.Any(x => x.Texture == null || x.UiTexture == null), LogType.Warning);
            this.Check("showObjects", !showObjects.Contains(null), LogType.Warning);
            this.Check("hideObjects", !hideObjects.Contains(null), LogType.Warning);
        }

        #endregion

        #region Logic

        private void Show() {
            foreach (Prompt prompt in prompts) {
                if (prompt != null)
                    NGUIHelper.SetTexture(prompt.UiTexture, prompt.Texture);
            }

            foreach (GameObject showObject in showObjects) {
                GameObjectHelper.SetActive(showObject, true);
            }

            foreach (GameObject hideObject in hideObjects) {
                GameObjectHelper.SetActive(hideObject, false);
            }
        }


        private void Hide() {
            foreach (Prompt prompt in prompts) {
                // Clears the widget so the prompt image does not remain after the step.
                if (prompt != null)
                    prompt.UiTexture.mainTexture = null;
            }

            foreach (var showObject in showObjects) {
                GameObjectHelper.SetActive(showObject, false);
            }

            foreach (var hideObject in hideObjects) {
                GameObjectHelper.SetActive(hideObject, true);
            }
        }

        #endregion

        #region Public API

        public virtual void FinishStep() {

            // Ignored with a warning when not activated, so a call after DeActivate fires nothing.
            if (!activated) {
                Debug.LogWarning("TutorialObject already deactivated");
                return;
            }

            EventSender.SendEvent(StepFinished);
        }

        #endregion

        #region Segments

        private Transform activateParent;
        protected bool activated;

        private void SetParent(Transform newParent) {
            if (newParent == null)
                return;

            // Remembers the current parent for SetInitParent; a null newParent leaves the
            // hierarchy untouched.
            activateParent = transform.parent;
            transform.parent = newParent;

            // Toggling active off and on makes OnDisable and OnEnable run again under the new
            // parent.
            GameObjectHelper.SetActive(gameObject, false);
            GameObjectHelper.SetActive(gameObject, true);
        }

        private void SetInitParent() {
            if (activateParent == null)
                return;

            transform.parent = activateParent;
            GameObjectHelper.SetActive(gameObject, false);
            GameObjectHelper.SetActive(gameObject, true);
        }

        #endregion
    }
}

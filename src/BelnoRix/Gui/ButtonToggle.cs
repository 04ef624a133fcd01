/*
 * Drives a shared on/off toggle. Start restores the saved arrowVisible preference, defaulting to
 * On, and each click flips the state. Every change is broadcast through the static ButtonAction,
 * so all subscribers hear from any ButtonToggle instance.
 */
using UnityEngine;
using System;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class ButtonToggle : MonoBehaviour
    {
        public enum ButtonState { On, Off }
        ButtonState btnState = ButtonState.Off;

        void Start()
        {
            SetButtonActiv(PlayerPrefsManager.GetInt(HighlightManager.ArrowVisible, 1) != 0);
        }

        public ButtonState GetState
        {
            get
            {
                return btnState;
            }
        }

        void OnClick()
        {
            SetButtonActiv(btnState != ButtonState.On);
        }

        private void SetButtonActiv(bool setActive)
        {
            btnState = setActive ? ButtonState.On : ButtonState.Off;
            ButtonAction.Invoke(gameObject, btnState);
        }

        /// <summary>
        /// The no-op initial handler means Invoke has a target even when nothing else is
        /// subscribed.
        /// </summary>
        public static Action<GameObject, ButtonState> ButtonAction = (button, state) => { return; };
    }
}

/*
 * Swaps this button's sprite between blue and grey to follow the shared ButtonToggle broadcast,
 * showing blue while the toggle is On.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowButton : MonoBehaviour
    {
        private UISprite sprite;

        private void OnEnable()
        {
            sprite = GetComponent<UISprite>();
            // The sprite starts blue on every enable and turns grey only when an Off broadcast
            // arrives while the button is enabled.
            SetActivButton();

            ButtonToggle.ButtonAction += ButtonAction;
        }

        private void OnDisable()
        {
            ButtonToggle.ButtonAction -= ButtonAction;
        }

        private void ButtonAction(GameObject gameObject, ButtonToggle.ButtonState buttonState)
        {
            SetActivButton(buttonState == ButtonToggle.ButtonState.On);
        }

        private void SetActivButton(bool isActive = true)
        {
            sprite.spriteName = isActive ? "blue_button" : "grey_button";
        }
    }
}

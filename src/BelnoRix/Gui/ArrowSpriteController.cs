/*
 * Runs one on-screen arrow for a horse. Init wires the ArrowTargetPosition, the lead line, the
 * colour sprite and the name and number labels from one HorseTargetInfo. Each LateUpdate asks the
 * target position whether it lies inside the screen margins and updates a three-state machine.
 * Only a change of state plays this object's TweenAlpha and the lead line's fade, forward or back.
 * The shared ButtonToggle broadcast can force the Off state, which freezes the visibility checks
 * until an On broadcast makes the arrow visible again.
 */
using System.Collections;
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowSpriteController : MonoBehaviour
    {
        [SerializeField]
        private ArrowTargetPosition targer;

        [SerializeField]
        private ArrowLeadTarget lead;

        [SerializeField]
        private ArrowColorSprite colorSrite;

        [SerializeField]
        private ArrowNameLabel HorseName;

        [SerializeField]
        private ArrowNamberLabel HourseNamber;
        private TweenAlpha tween;

        private enum ArroeState
        {
            visibleCamera, NotVisibleCamera, BottonOff
        }

        private ArroeState state;

        private void OnEnable()
        {
            StartCoroutine(LateEnable());
            // Enabling resets the state to visible without playing a tween. The next LateUpdate
            // fades the arrow out only if its target is outside the margins.
            state = ArroeState.visibleCamera;
        }

        private IEnumerator LateEnable()
        {
            yield return new WaitForEndOfFrame();
            // Layer 15 is the layer that HighlightManager adds to the main camera's culling and
            // event masks.
            gameObject.layer = 15;
        }

        public void Init(CameraController cameraController, HorseTargetInfo horseTargetInfo)
        {
            // Removes any earlier subscription first, so repeated Init calls keep a single handler.
            ButtonToggle.ButtonAction -= ButtonAction;
            ButtonToggle.ButtonAction += ButtonAction;

            transform.localScale = Vector3.one;

            if (targer == null)
            {
                Debug.Log("not set Target in Inspector");
                return;
            }

            // References not set in the Inspector are looked up once among the children and then
            // kept.
            if (lead == null)
            {
                lead = GetComponentInChildren<ArrowLeadTarget>();
            }

            if (colorSrite == null)
            {
                colorSrite = GetComponentInChildren<ArrowColorSprite>();
            }

            if (HorseName == null)
            {
                HorseName = GetComponentInChildren<ArrowNameLabel>();
            }

            if (HourseNamber == null)
            {
                HourseNamber = GetComponentInChildren<ArrowNamberLabel>();
            }


            if (tween == null)
            {
                tween = GetComponent<TweenAlpha>();
            }

            // If this object was inactive, activating it runs OnEnable, which resets the state to
            // visible before the parts below are set up.
            if (transform.parent != null)
            {
                transform.parent.gameObject.SetActive(true);
            }
            gameObject.SetActive(true);

            targer.Init(cameraController, horseTargetInfo);
            lead.Init(targer.transform, transform, horseTargetInfo.TargerColor);
            colorSrite.Init(horseTargetInfo.TargerColor);
            HorseName.Init(horseTargetInfo.TargetHorseName);
            HourseNamber.Init(horseTargetInfo.TargetNumber);
        }

        private void OnDestroy()
        {
            ButtonToggle.ButtonAction -= ButtonAction;
        }

        private void ButtonAction(GameObject button, ButtonToggle.ButtonState buttonState)
        {
            // On only lifts the Off state. An arrow already visible, or hidden by the camera
            // check, is left alone.
            if (buttonState == ButtonToggle.ButtonState.On)
            {
                if (state == ArroeState.BottonOff)
                {
                    state = ArroeState.visibleCamera;
                    UpdateState();
                }
            }
            else
            {
                // Off always hides the arrow at once, even when it is already hidden.
                state = ArroeState.BottonOff;
                UpdateState();
            }
        }

        void LateUpdate()
        {
            if (state == ArroeState.BottonOff)
                return;

            if (targer.InsideScopeCamera())
            {

                // The state changes only on transitions, so the tweens restart once per change and
                // not every frame.
                if (state != ArroeState.visibleCamera)
                {
                    state = ArroeState.visibleCamera;
                    UpdateState();
                }
            }
            else if (state != ArroeState.NotVisibleCamera)
            {
                state = ArroeState.NotVisibleCamera;
                UpdateState();
            }
        }

        private void UpdateState()
        {
            switch (state)
            {
                case ArroeState.BottonOff:
                    SetVizible(false);
                    break;
                case ArroeState.visibleCamera:
                    SetVizible(true);
                    break;
                case ArroeState.NotVisibleCamera:
                    SetVizible(false);
                    break;
            }
        }

        private void SetVizible(bool vizible)
        {
            // Both fades run together, so the arrow and its lead line appear and vanish as one.
            if (vizible)
            {
                tween.PlayForward();
                lead.SetVizible(true);
            }
            else
            {
                tween.PlayReverse();
                lead.SetVizible(false);
            }
        }
    }
}

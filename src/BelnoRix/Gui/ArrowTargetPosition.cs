/*
 * Keeps an arrow's UI position over a horse's world target and reports whether that position lies
 * within the screen margins. Init stores the target and subscribes to the camera controller, whose
 * CameraChanged events supply the race camera. Until the first event the camera is null, so
 * nothing moves and InsideScopeCamera reports false. Each LateUpdate projects the target through
 * the race camera into screen pixels and back out through the layer-8 UI camera.
 */
using System.Collections;
using UnityEngine;

namespace BelnoRix.Gui
{
    public class ArrowTargetPosition : MonoBehaviour
    {
        public Camera curentCamera;
        public Camera uiCamera;

        public HorseTargetInfo horseTarget;

        private Transform myTransform;

        private CameraController cameraController;

        private void Awake()
        {
            myTransform = transform;
            uiCamera = NGUITools.FindCameraForLayer(8);
        }

        private void OnEnable()
        {
            SetPosition();
            StartCoroutine(LateStart());
        }

        private IEnumerator LateStart()
        {
            yield return new WaitForEndOfFrame();
            gameObject.layer = 15;
        }

        private void OnCameraChanged(WatchingCamera watchingCamera)
        {
            curentCamera = watchingCamera.Camera;
        }

        public void Init(CameraController cameraController, HorseTargetInfo horseTarget)
        {
            this.horseTarget = horseTarget;
            gameObject.SetActive(true);

            this.cameraController = cameraController;

            if (cameraController != null)
            {
                cameraController.CameraChanged += OnCameraChanged;
            }
        }

        private void OnDestroy()
        {
            if (cameraController != null)
            {
                cameraController.CameraChanged -= OnCameraChanged;
            }

            cameraController = null;
        }

        void LateUpdate()
        {
            SetPosition();
        }

        private void SetPosition()
        {
            if (curentCamera == null || horseTarget == null)
                return;

            Vector3 pos = curentCamera.WorldToScreenPoint(horseTarget.TargetTransform.position);
            Vector3 target = uiCamera.ScreenToWorldPoint(pos);
            // Only x and y follow the target; this object's own z is kept.
            myTransform.position = new Vector3(target.x, target.y, myTransform.position.z);
        }

        public bool InsideScopeCamera()
        {
            if (curentCamera == null || !curentCamera.isActiveAndEnabled)
                return false;

            // Viewport coordinates run from 0 to 1, so the test keeps 5% margins on three sides
            // and 10% at the top. A point at (0.5, 0.92) fails.
            Vector3 pos = uiCamera.WorldToViewportPoint(myTransform.position);

            return pos.x > 0.05f &&
                   pos.y > 0.05f &&
                   pos.x < 0.95f &&
                   pos.y < 0.9f;
        }

        private bool InsideScopeCamera(Vector3 pos)
        {
            if (curentCamera == null || !curentCamera.isActiveAndEnabled)
                return false;

            // Applies the same margin test to any world point instead of this object's position.
            pos = uiCamera.WorldToViewportPoint(pos);

            return pos.x > 0.05f &&
                   pos.y > 0.05f &&
                   pos.x < 0.95f &&
                   pos.y < 0.9f;
        }
    }
}

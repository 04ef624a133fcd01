/*
 * Keeps an object at a constant apparent size on screen. After the optional camera-facing update
 * from the base class, it measures how much of the viewport a segment spans, and then rescales the
 * object so that span equals scale. The segment is one local unit long, centred on the object and
 * lying along the camera's up direction.
 */
using UnityEngine;

namespace BelnoRix.AroundTheWorld
{
    public class AWObjectScaler : AWBanner
    {
        [SerializeField, Range(0.001f, 1)]
        private float scale = 0.05f;
        
        [SerializeField]
        private bool lookAtCamera = true;
        
        protected override void LateUpdate()
        {
            if (lookAtCamera)
            {
                base.LateUpdate();
            }
            
            if (cam == null || camTransform == null)
            {
                return;
            }
            
            var cameraUp = camTransform.TransformVector(Vector3.up);
            var localOne = transform.InverseTransformVector(cameraUp).normalized;

            var a = transform.TransformPoint(-localOne / 2f);
            var b = transform.TransformPoint(localOne / 2f);

            var aPos = cam.WorldToViewportPoint(a);
            var bPos = cam.WorldToViewportPoint(b);

            var dist = Vector3.Distance(aPos, bPos);
            var magnitude = dist;
            // A span of zero would make the division fail, so scale is left unchanged. Example: a
            // span of 0.1 of the viewport with scale 0.05 halves localScale, so the next frame
            // measures about 0.05.
            if (magnitude > 0f)
            {
                transform.localScale *= scale / magnitude;
            }
        }
    }
}

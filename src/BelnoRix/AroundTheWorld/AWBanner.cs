/*
 * Billboard that each LateUpdate turns this object to face the same way as the first camera whose
 * culling mask includes the object's layer. With upwards set it also matches the camera's up;
 * otherwise it uses world up.
 */
using UnityEngine;
using System.Linq;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix.AroundTheWorld
{
    public class AWBanner : OptimizedMonoBehaviour
    {
        [SerializeField] private bool upwards;
        protected Camera cam;
        protected Transform camTransform;

        protected virtual void Awake()
        {
            // If no camera renders this layer, cam stays null and LateUpdate does nothing.
            cam = Camera.allCameras.FirstOrDefault(c => (c.cullingMask & 1 << gameObject.layer) != 0);
            if (this.Check("Camera", cam != null, LogType.Warning))
            {
                camTransform = cam.transform;
            }
        }
        protected virtual void LateUpdate()
        {
            if (cam == null || camTransform == null)
            {
                return;
            }

            if (upwards)
            {
                transform.rotation = Quaternion.LookRotation(camTransform.forward, camTransform.up);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(camTransform.forward);
            }
        }
    }
}

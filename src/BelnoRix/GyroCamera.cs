/*
 * Rotates the camera from the device gyroscope and from mouse or touch drag. Each Update builds a
 * pitch amount (rotation_X) and a yaw amount (rotation_Y), taken from the gyro rotation rate when
 * it is available and from the drag offset. These amounts are applied once, around the local right
 * axis and the world up axis, and then set back to zero. OnEnable can restore the rotation
 * captured in Awake.
 */
using System;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	[RequireComponent(typeof(Camera))]
	public class GyroCamera : MonoBehaviour
	{
        [SerializeField]
        private float gyroSensitivity = 50f;
        [SerializeField]
        private float touchSensitivity_X = 4f;
		[SerializeField]
		private float touchSensitivity_Y = 1.5f;
        [SerializeField]
        private bool resetOnEnable = true;

        // Gyroscope support
        private Transform myTransform;
        private Gyroscope gyroscope;
        private bool gyroEnabled;

        /// <summary>
        /// The pointer position and touch count from the last frame, compared on the next frame to
        /// get the drag delta.
        /// </summary>
        private Vector3 mousePosition = Vector3.zero;
		private int touchCount;
        private Quaternion initialRotation;

        private float rotation_X;
        private float rotation_Y;


        private void Awake()
        {
            myTransform = transform;
        
            gyroscope = Input.gyro;
            initialRotation = myTransform.localRotation;
        }

        private void Start()
        {
            gyroscope.enabled = true;
            // The enabled flag is read back after it is set; a false value is taken to mean there
            // is no gyroscope, and gyro input is then skipped.
            gyroEnabled = gyroscope.enabled;
            if(!gyroEnabled)
            {
                Debug.LogWarning("The device's gyroscope is not detected", this);
            }
        }

        private void OnEnable()
        {
            if(resetOnEnable)
            {
                myTransform.localRotation = initialRotation;
            }
            rotation_X = 0;
            rotation_Y = 0;
        }


		private void Update()
		{
            if (gyroEnabled)
            {
                // The gyro part is assigned rather than added, so it holds only this frame's rate.
                // unscaledDeltaTime keeps the rotation working while Time.timeScale is zero.
                rotation_X = -gyroscope.rotationRate.x * Time.unscaledDeltaTime * gyroSensitivity;
                rotation_Y = -gyroscope.rotationRate.y * Time.unscaledDeltaTime * gyroSensitivity;
            }

            // Drag counts only after the press has begun and while the touch count is unchanged.
            // This keeps the first frame of a press, or a finger being added or lifted, from
            // jumping by the distance from a stale position.
            if(Input.GetMouseButton (0) && !Input.GetMouseButtonDown (0) && Input.touchCount == touchCount)
			{
                Vector3 offset = Input.mousePosition - mousePosition;
           
				// For example, a 10 px vertical drag over 0.02 s with touchSensitivity_Y at 1.5
				// adds 0.3 degrees of pitch. Horizontal drag is negated and uses the X
				// sensitivity.
				rotation_X += offset.y * Time.unscaledDeltaTime * touchSensitivity_Y;
				rotation_Y += -offset.x * Time.unscaledDeltaTime * touchSensitivity_X;
            }

            mousePosition = Input.mousePosition;
			touchCount = Input.touchCount;

			if(!rotation_X.Equals(0) || !rotation_Y.Equals(0))
			{
				// Pitch turns around the camera's own right axis and yaw around the world up axis,
				// so yawing does not tilt the horizon.
				myTransform.RotateAround(myTransform.position, myTransform.right, rotation_X);
				myTransform.RotateAround(myTransform.position, Vector3.up, rotation_Y);

                rotation_X = 0;
                rotation_Y = 0;
			}
        }
    }
}

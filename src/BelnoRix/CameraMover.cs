/*
 * Moves the transform along a curve over time. StartMoving resets the transform to the start of
 * the curve and records the start time. Each ManualUpdate call, which the owner must make because
 * this class has no Update, maps the elapsed seconds through positionCurve to a path parameter and
 * places the transform at that point of traectoryCurve.
 */
using UnityEngine;
using UnityLibrary.Additions;

namespace BelnoRix
{
	public class CameraMover : OptimizedMonoBehaviour 
	{
        [SerializeField]
        private Curve traectoryCurve;
        [SerializeField]
        private AnimationCurve positionCurve = new AnimationCurve(
                        new Keyframe(0f, 0f), 
                        new Keyframe(10f, 1f));

        private float startTime;
        private bool moving;


        private void OnEnable()
        {
            // When either curve is missing, the transform is not reset.
            if(positionCurve == null || traectoryCurve == null)
			{
                return;
            }

            Reset();
        }

        public void Reset()
        {
            moving = false;
            MoveTo(0f);
        }

        public void StartMoving()
        {
            Reset();

            moving = true;
            startTime = Time.timeSinceLevelLoad;
        }


        public void ManualUpdate()
        {
            if(moving)
            {
                MoveFurther();
            }
        }
        

        private void MoveFurther()
        {
            if(positionCurve == null)
            {
				return;
            }
            MoveTo(positionCurve.Evaluate(Time.timeSinceLevelLoad - startTime));
        }

        private void MoveTo(float t)
        {
            if(traectoryCurve != null)
            {
				// Clamping keeps the transform on the path ends even if positionCurve returns a
				// value outside 0..1.
				transform.position = traectoryCurve.EvaluatePoint(Mathf.Clamp01(t));
            }            
        }
	}
}

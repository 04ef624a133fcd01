/*
 * Feeds the animator a Direction float for leaning into turns. Each frame it measures the signed
 * angle between the previous and current velocity, turns it into a rate per second, smooths it and
 * scales it by speed.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class GreyhoundRunnerAnimatorController : RunnerAnimatorController
	{
		[SerializeField]
		string directionParameterName = "Direction";
		
		[SerializeField]
		float diractionAngleDamping = 2f;

		[SerializeField]
		float tiltAngleScale = 0.85f;
		
		float direction;
		float diractionAngle;

		public float Direction {
			get {
				return direction;
			}
		}

		protected override void Awake ()
		{
			base.Awake();
			this.Check("directionParameterName", !string.IsNullOrEmpty(directionParameterName));
		}
		
		protected override void Update ()
		{
			if (animator != null) {
				float angle;
				if (lastVelocity == Vector3.zero || Velocity == Vector3.zero) {
					angle = 0;
				} else {
					angle = Vector3.Angle(lastVelocity, Velocity);				
					if (Vector3.Cross(lastVelocity, Velocity).y < 0)
						angle = -angle;
				}		
				if (!Time.timeScale.Equals(0)) {
					// Dividing by scaled frame time turns the angle into a rate: 1 degree in a
					// 0.02 s frame is 50 degrees per second. This is skipped when paused to avoid
					// dividing by zero.
					angle /= (Time.deltaTime * Time.timeScale);
				}
				diractionAngle = Mathf.Lerp(diractionAngle, angle, Time.deltaTime * diractionAngleDamping * Time.timeScale);
				var newDirection = diractionAngle * Velocity.magnitude * tiltAngleScale / 360f;
				if (direction != newDirection) {
					direction = newDirection;
					animator.SetFloat(directionParameterName, direction);
				}
			}
			base.Update ();
		}
	}
}

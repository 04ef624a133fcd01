/*
 * Moves a starting-gate vehicle along a Bezier path. It starts at a slow leading speed. When its
 * trigger meets a collider tagged "StartPoint", it switches to a faster departing speed, closes
 * its barrier component and raises StartPointPassed. Update advances the mover only after
 * StartMoving, and SetTrajectory must come first so the mover has a path. When the mover reports
 * arrival, the vehicle raises Arrived and deactivates itself. GetDestinationForRunner clamps a
 * runner's position onto the segment between the two gate posts.
 */
using UnityEngine;
using System;

using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class StartingGateVehicle : MonoBehaviour 
	{
		// Events ------------------------------------------------------------------------------------------------------
		public event Action StartPointPassed;
		public event Action Arrived;

		// Members -----------------------------------------------------------------------------------------------------
		BezierMover bezierMover = new BezierMover();
		TrotCarFenceOpen barrier;
		float speed;
		float desiredSpeed;
		[SerializeField]
		float leadingSpeed = 5.0f;
		[SerializeField]
		float departingSpeed = 25.0f;
		bool leadingHorses;
		bool moving;
		float barrierWidth = 10.0f;
		float speedFactor = 1.0f;
		string startPointTag = "StartPoint";

		// Unity -------------------------------------------------------------------------------------------------------
		void Awake() 
		{
			leadingHorses = true;
			// This only sets the target; the real speed starts at zero and eases toward it.
			Speed = leadingSpeed;

			barrier = GetComponent<TrotCarFenceOpen>();
			this.Check ("barrier", barrier != null, LogType.Error);

			bezierMover.Arrived += OnArrived;
		}

		void OnTriggerEnter (Collider startPointCollider)
		{
			// Clearing leadingHorses makes this fire once; Reset does not set it back.
			if (leadingHorses && startPointCollider != null && startPointCollider.tag == startPointTag)
			{
				leadingHorses = false;
				Speed = departingSpeed;

				if (barrier != null)
				{
					barrier.Close();
				}

				EventSender.SendEvent (StartPointPassed);
			}
		}

		void Update() 
		{
			if (moving)
			{
				// UpdateSpeed lerps speed toward desiredSpeed by deltaTime times speedFactor, so
				// it closes a fraction of the gap each frame: from 0 toward 5 at 0.02 s it reaches
				// 0.1.
				UpdateSpeed();
				bezierMover.MoveFurther_ByWapoints (Speed * Time.deltaTime);
			}
		}

		// Public ------------------------------------------------------------------------------------------------------
		public float Speed
		{
			get
			{
				return speed;
			}
			// The private setter writes desiredSpeed rather than speed, so outside readers see the
			// eased value.
			private set
			{
				desiredSpeed = value;
			}	
		}

		public float BarrierWidth
		{
			get
			{
				return barrierWidth;
			}
			set
			{
				barrierWidth = value;
			}
		}

		public void SetTrajectory (BezierCurve trajectory, float t_start, float t_end, bool ascendingDirection, int lapCount = 0)
		{
			bezierMover.Initialize (transform, trajectory, t_start, t_end, ascendingDirection, lapCount);
		}

		public void Reset()
		{
			moving = false;
			bezierMover.Reset ();
		}

		public void StartMoving()
		{
			moving = true;
		}

		public void StopMoving()
		{
			moving = false;
		}

		public Vector3 GetDestinationForRunner (Vector3 runnerPosition)
		{
			Vector3 runnerDestination;

			// The posts sit half the barrier width either side of the vehicle in local space, 5
			// units each side with the default width of 10.
			Vector3 postLeftWorldPosition = transform.TransformPoint (Vector3.left * BarrierWidth / 2.0f);
			Vector3 postRightWorldPosition = transform.TransformPoint (Vector3.right * BarrierWidth / 2.0f);
			Vector3 postsVector = postRightWorldPosition - postLeftWorldPosition; // BarrierWidthVector
			Vector3 runnerToLeftPostVector = runnerPosition - postLeftWorldPosition;
			// The runner's offset from the left post is projected onto the post line; the checks
			// below keep the result between the posts.
			Vector3 projectionOnPostsVector = Vector3.Project (runnerToLeftPostVector, postsVector);

			// React on case when projection vector has direction opposite to BarrierWidthVector
			if (Vector3.Dot (projectionOnPostsVector, postsVector) < 0)
			{
				// Projection vector is located behind left post
				runnerDestination = postLeftWorldPosition;
			}
			else
			{
				// React on case when projection vector is longer than BarrierWidthVector
				if (projectionOnPostsVector.sqrMagnitude > postsVector.sqrMagnitude)
				{
					// Projection vector is located after right post
					runnerDestination = postRightWorldPosition;
				}
				else
				{
					// Projection vector is located inside of BarrierWidthVector
					runnerDestination = postLeftWorldPosition + projectionOnPostsVector;
				}
			}

			return runnerDestination;
		}

		// Implementation ----------------------------------------------------------------------------------------------
		void UpdateSpeed()
		{
			// Exponential decay.
			speed = Mathf.Lerp (speed, desiredSpeed, Time.deltaTime * speedFactor);
		}

		void OnArrived()
		{
			// Arrived is raised before Hide, so listeners run while the object is still active.
			EventSender.SendEvent (Arrived);
			Hide();
		}

		void Hide()
		{
			gameObject.SetActive(false);			
		}
	}
}

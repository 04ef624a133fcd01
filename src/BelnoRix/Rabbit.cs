/*
 * Moves the transform along a Bezier path at an adjustable speed and draws that path as a rail.
 * Start sets up a BezierMover with the transform, curve and start position, and fills the
 * LineRenderer. While moving, Update eases speed toward the value last assigned through Speed and
 * advances the mover by speed times the frame time. StartMoving resets the mover before it moves;
 * StopMoving only halts it.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class Rabbit : OptimizedMonoBehaviour 
	{
        [SerializeField]
        private float speed = 16;
        [SerializeField]
        private BezierCurve traectoryCurve;
        [SerializeField]
        private float startPos;
        [SerializeField]
        private LineRenderer lineRenderer;
        [SerializeField]
        private float railSectionLength = 2f;

        private float desiredSpeed;
        private float speedFactor = 5f;
        private bool moving;

        BezierMover bezierMover = new BezierMover();

		public float Speed
		{
			get { return speed; }
            // Setting Speed only sets the target. The getter returns the current eased speed, so
            // reading it right after setting it still gives the old value.
            set { desiredSpeed = value; }
		}

		public bool IsMoving
		{
			get { return moving; }
		}

		public Vector3 Position
		{
            get { return transform.position; }
        }

        private void Awake()
        {
            this.Check("traectoryCurve", traectoryCurve != null);
            this.Check("lineRenderer", lineRenderer != null);
            
            desiredSpeed = speed;
        }

        private void OnEnable()
        {
            Reset();
        }

        private void Start()
		{
			bezierMover.Initialize(transform, traectoryCurve, startPos, 0.99f, true, 1);

			DrawRail();
        }

		private void Update()
		{
			if(moving)
			{
                UpdateSpeed();
                bezierMover.MoveFurther_ByWapoints(Speed * Time.deltaTime);
            }
        }


        public void Reset()
		{
			moving = false;
            bezierMover.Reset();
        }

		public void StartMoving()
        {
            Reset();
            moving = true;
        }
        
        public void StopMoving()
        {
            moving = false;
        }


        private void UpdateSpeed()
        {
            // The blend factor is deltaTime times 5, about 0.083 at 60 fps. For example, easing
            // from 16 toward 20 gives about 16.33 after the first frame.
            speed = Mathf.Lerp(speed, desiredSpeed, Time.deltaTime * speedFactor);
        }

		private void DrawRail()
		{
            if(traectoryCurve == null || lineRenderer == null)
            {
                return;
            }
            
            // sections count from path length and desired section length
            int sectionsCount = Mathf.CeilToInt(traectoryCurve.length / Mathf.Max(1, railSectionLength));

            if(sectionsCount <= 0)
            {
                return;
            }

            // line is made of points and sections in between them
            // so there must be one point more than sections count
            lineRenderer.positionCount = sectionsCount + 1;
            float step = 1f / sectionsCount;

            int counter = 0;
            // Comparing step_t - 1 with half a step lets the loop reach t ≈ 1 despite float
            // rounding, which gives sectionsCount + 1 points in total.
            for(float step_t = 0; step_t - 1 < step / 2; step_t += step)
            {
                // When section is the last then set its place to start point
                var position = traectoryCurve.GetPointAt(step_t < 1f ? step_t : 0);
                lineRenderer.SetPosition(counter, position);
                counter++;
            }
        }
	}
}

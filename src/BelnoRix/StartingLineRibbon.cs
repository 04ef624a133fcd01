/*
 * Ribbon across the start line that stretches from a begin point to an end point and is opened by
 * an animation. Awake keeps the animator disabled so nothing plays early. Init places the ribbon
 * at a start point with that point's stall rotation, moves the end point by the requested length
 * and scales the rope to fit. Open plays the base effect and then enables the animator.
 */
using UnityEngine;

using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class StartingLineRibbon : Stalls {

        [SerializeField]
        private Transform beginPoint;

        [SerializeField]
        private Transform endPoint;

        [SerializeField]
        private LineRenderer rope;

        [SerializeField]
        private LineRenderer shadow;

        [SerializeField]
        private Animator openAnimator;

        /// <summary>
        /// Runs its own checks before the base class check on the open effect.
        /// </summary>
        protected override void Awake()
        {
            if(this.Check("openAnimator", openAnimator != null))
            {
                openAnimator.enabled = false;
            }

            this.Check("beginPoint", beginPoint != null);
            this.Check("endPoint", endPoint != null);
            this.Check("rope", rope != null);
            

            base.Awake();

            
        }

        public void Init(StartPointBase startPoint, float length)
        {
            // Without the begin point, end point and rope nothing can be laid out, so the ribbon
            // is left where it is.
            if (beginPoint == null || endPoint == null || rope == null){
                return;
            }

            this.transform.position = startPoint.transform.position;
            this.transform.rotation = startPoint.StallsRotation;
            // Moves the end point by length toward negative local x; starting from local x 0 with
            // length 8, it ends at -8.
            endPoint.localPosition = new Vector3(endPoint.localPosition.x - length, endPoint.localPosition.y, endPoint.localPosition.z);

            //rope
            float dist = Vector3.Distance(beginPoint.transform.position, endPoint.transform.position);
            // Only local z is changed, so the rope mesh must run along its local z axis for this
            // to match the gap.
            rope.transform.localScale = new Vector3(rope.transform.localScale.x, rope.transform.localScale.y, dist);

            if (shadow != null){
                // The shadow takes the rope's x and y scale rather than its own, so both share the
                // same cross-section.
                shadow.transform.localScale = new Vector3(rope.transform.localScale.x, rope.transform.localScale.y, dist);
            }
            
        }

        public override void Open()
        {
            base.Open();
            if (openAnimator != null){
                openAnimator.enabled = true;
            }
        }
	}
}

/*
 * Builds and opens the physical starting gate as a row of prefab pieces laid out along a start
 * point's side direction. SetStalls places an optional begin piece one spacing before the row, one
 * middle stall per competitor, and an optional end piece one spacing past the last stall. The
 * overload that takes runners builds the row and then writes each runner's number onto the stall
 * at the same index. Open plays the base effect and then opens every stall in the row. The begin
 * and end pieces are created once and then moved on later calls, while the middle stalls are
 * destroyed and rebuilt.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class StageStalls : Stalls
	{
        [SerializeField]
        private GameObject beginStagePrefab;

		[SerializeField]
		private HorseStage middleStagePrefab;
		
        [SerializeField]
        private GameObject endStagePrefab;

        [SerializeField]
        private GameObject stallsContainer;

        private GameObject beginStage;
        private GameObject endStage;
		private List<HorseStage> stalls = new List<HorseStage>(); 
		private StartPointBase stallsStartPoint;
		private float stallsStartSpacing;
		
        protected override void Awake()
        {
            base.Awake();
            // Each serialized reference is passed to Check with its field name, and every use
            // below still guards against null on its own.
            this.Check ("middleStagePrefab", middleStagePrefab != null);
            this.Check ("beginStagePrefab", beginStagePrefab != null);
            this.Check ("endStagePrefab", endStagePrefab != null);
            this.Check ("stallsContainer", stallsContainer != null);
            
        }

        public virtual void SetStalls(StartPointBase startPoint, float startSpacing, int competitorCount)
        {
            // Skips the rebuild only when the count, the start point and the spacing are all
            // unchanged.
            if (stalls.Count == competitorCount && startPoint == stallsStartPoint && startSpacing == stallsStartSpacing){
                return;
            }
            stallsStartPoint = startPoint;
            stallsStartSpacing = startSpacing;
            
            // Null entries are skipped because a stall's object may already have been destroyed
            // elsewhere, which makes a Unity reference compare equal to null.
            foreach(var stall in stalls){
                if (stall != null){
                    Destroy(stall.gameObject);
                }
            }
            stalls.Clear();

            // A zero side direction falls back to world right, so the layout always has a unit
            // direction to step along.
            Vector3 stallsDir = (startPoint.StallsSideDirection == Vector3.zero ?  Vector3.right : startPoint.StallsSideDirection.normalized);
            // Turns the side direction a quarter turn about up to face the pieces across the row;
            // for world right this gives world forward, so rot is the identity.
            Quaternion rot = Quaternion.LookRotation(Quaternion.AngleAxis(-90, Vector3.up) * stallsDir); 

            //START
            if (beginStagePrefab != null){
                if (beginStage == null){
                    beginStage = Instantiate<GameObject>(beginStagePrefab);
                }
                // Worked example with spacing 2, three competitors and side direction right: begin
                // at -2, stalls at 0, 2 and 4, end at 6, all relative to the start point.
                beginStage.transform.position = startPoint.transform.position + (stallsDir * startSpacing * (-1));
                beginStage.transform.rotation = rot;
                beginStage.transform.parent = stallsContainer != null ? stallsContainer.transform : transform;
            }

            //MIDDLE
            for (int competitorNumber = 0; competitorNumber < competitorCount; competitorNumber++)
            {
                if (middleStagePrefab != null)
                {
                    // Stall i sits i spacings along the row, so the first stall is exactly on the
                    // start point.
                    HorseStage stage = Instantiate<HorseStage>(
						middleStagePrefab, 
						startPoint.transform.position + (stallsDir * startSpacing * competitorNumber), 
						transform.rotation);
                    stage.transform.parent = stallsContainer != null ? stallsContainer.transform : transform;
                    stalls.Add(stage);

                }
            }



            //END
            if (endStagePrefab != null)
            {
                if (endStage == null){
                    endStage = Instantiate<GameObject>(endStagePrefab);
                }
                endStage.transform.position = startPoint.transform.position + (stallsDir * startSpacing * competitorCount);
                endStage.transform.rotation = rot;
                endStage.transform.parent = stallsContainer != null ? stallsContainer.transform : transform;
            }
         }

        /// <summary>
        /// Numbers are reassigned even when the stall count is unchanged and the rebuild is
        /// skipped.
        /// </summary>
        public virtual void SetStalls(StartPointBase startPoint, float startSpacing, List<Runner> runners)
        {
            SetStalls(startPoint, startSpacing, runners != null ? runners.Count(): 0);

            if (runners != null)
            {
                // Stops at the shorter of the runner list and the stall list, and a null runner
                // leaves its stall's number untouched.
                for (int i = 0; i < runners.Count() && i < stalls.Count; i++)
                {
                    if (runners.ElementAtOrDefault(i) != null)
                    {
                        stalls[i].SetNumber(runners.ElementAtOrDefault(i).Number);
                    }
                }
            }            
        }

        public override void Open()
        {
			base.Open();
            foreach(var stall in stalls){
                if (stall != null){
                    stall.Open();
                }
            }
        }

    }
}

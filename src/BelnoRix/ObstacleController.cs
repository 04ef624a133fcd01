/*
 * Switches the track between hurdle and fence obstacles. Awake collects the JumpingObstacle
 * components under the hurdles and fences objects once. EnableHurdles and EnableChases each
 * activate one group and deactivate the other.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{ 
    public class ObstacleController : MonoBehaviour
    {
        [SerializeField]
        private GameObject hurdles;

        [SerializeField]
        private GameObject fences;

        List<JumpingObstacle> hurdleList = new List<JumpingObstacle>();
        List<JumpingObstacle> fenceList = new List<JumpingObstacle>();

        void Awake()
        {
            if (this.Check("hurdles", hurdles != null, LogType.Warning))
            {
                // Components are gathered only here, so obstacles added later, or inactive during
                // Awake, are not part of either list.
                hurdleList.AddRange(hurdles.GetComponentsInChildren<JumpingObstacle>());
            }

            if (this.Check("fences", fences != null, LogType.Warning))
            {
                fenceList.AddRange(fences.GetComponentsInChildren<JumpingObstacle>());
            }
        }

        public void EnableHurdles()
        {
            // Setting Activated also toggles each obstacle's nav mesh blocker objects.
            for (int i = 0; i < hurdleList.Count; i++)
            {
                hurdleList[i].Activated = true;
            }

            for (int i = 0; i < fenceList.Count; i++)
            {
                fenceList[i].Activated = false;
            }
        }

        public void EnableChases()
        {
            for (int i = 0; i < hurdleList.Count; i++)
            {
                hurdleList[i].Activated = false;
            }

            for (int i = 0; i < fenceList.Count; i++)
            {
                fenceList[i].Activated = true;
            }
        }
    }
}

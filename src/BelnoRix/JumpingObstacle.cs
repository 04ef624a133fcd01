/*
 * Represents one jump on the track. It gives runners a point to aim for on the entry line between
 * two markers, plus a fixed point beyond the jump, and Activated switches the obstacle's nav mesh
 * blocker objects on or off. Marker positions are read once in Awake and cached, so moving the
 * markers later does not change the destinations.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public class JumpingObstacle : MonoBehaviour
    {
        [SerializeField]
        private Collider prepareCollider;

        [SerializeField]
        private Collider jumpCollider;

        [SerializeField]
        private Transform entryLeft;

        [SerializeField]
        private Transform entryRight;

        [SerializeField]
        private Transform outside;

        [SerializeField]
        private GameObject navMeshObstacles;

        private Vector3 entryLeftPos;
        private Vector3 entryRightPos;
        private Vector3 outsidePos;

        private bool activated;

        #region Private Methods

        void Awake()
        {
            this.Check("prepareCollider", prepareCollider != null, LogType.Warning);
            this.Check("jumpCollider", jumpCollider != null, LogType.Warning);

            if (this.Check("outside", outside != null, LogType.Warning))
            {
                outsidePos = outside.transform.position;
            }

            // If entryLeft fails its check, the && skips the entryRight check, and both cached
            // entry positions keep their default of Vector3.zero.
            if (
                this.Check("entryLeft", entryLeft != null, LogType.Warning) &&
                this.Check("entryRight", entryRight != null, LogType.Warning)
                )
            {
                entryLeftPos = entryLeft.transform.position;
                entryRightPos = entryRight.transform.position;
            }
            this.Check("navMeshObstacles", navMeshObstacles != null, LogType.Warning);
        }

        #endregion

        #region Public Methods

        public bool Activated
        {
            get
            {
                return activated;
            }

            set
            {
                // The blocker objects are switched before the flag is stored, so they follow every
                // assignment, including a repeated one.
                GameObjectHelper.SetActive(navMeshObstacles, value);
                activated = value;
            }
        }

        public Vector3 GetDestination(Vector3 runnerPosition)
        {
            return VectorHelper.GetClosestSegmentPoint(runnerPosition, entryLeftPos, entryRightPos);
        }

        /// <summary>
        /// The same cached point comes back for every runner position; it is Vector3.zero if
        /// outside was missing in Awake.
        /// </summary>
        public Vector3 GetOutsideDestination(Vector3 runnerPosition)
        {
            return outsidePos;
        }

        #endregion
    }
}

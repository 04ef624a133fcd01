/*
 * Exposes a read-only offset vector set in the inspector, defaulting to 10 units along x.
 */
using UnityEngine;

namespace BelnoRix
{
    public class PositionShift : MonoBehaviour
    {
        [SerializeField]
        private Vector3 shift = new Vector3(10, 0, 0);

        public Vector3 Shift
        {
            get
            {
                return shift;
            }
        }
    }
}

/*
 * Exposes a serialized metric system choice read-only, on an object that must also carry a
 * StartPointBase component.
 */
using UnityEngine;
using UnityLibrary;

namespace BelnoRix
{
    [UnityEngine.RequireComponent(typeof(StartPointBase))]
    public class DistanceMeter : MonoBehaviour
    {
        public GameSettings.MetricSystemType MetricSystemType { get { return metricSystemType; } }

        [SerializeField]
        private GameSettings.MetricSystemType metricSystemType;
    }
}

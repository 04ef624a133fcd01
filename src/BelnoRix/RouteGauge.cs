/*
 * Stores a metric system type set in the inspector and exposes it read-only on the route object.
 */
using UnityEngine;

namespace BelnoRix
{
    public class RouteGauge : MonoBehaviour
    {
        [SerializeField]
        private GameSettings.MetricSystemType metricSystemType;

        public GameSettings.MetricSystemType MetricSystemType
        {
            get
            {
                return metricSystemType;
            }
        }
    }
}

/*
 * Abstract contract for a race start point: where the stall row runs and faces, the surface type,
 * how many runners fit at a given spacing, the waypoints, an optional particular finish, the
 * navigation layer and the start destination factor. It also stores an integer turn value and a
 * serialized list that pairs extra navigation layers with switch times.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

using UnityLibrary.Extensions;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace BelnoRix
{
    public abstract class StartPointBase : MonoBehaviour
    {
        [SerializeField]
        private int trueTurn = 0;

        [SerializeField]
        private List<Layers> aditionalLayersParams = new List<Layers>();

        
        /// <summary>
        /// Inspector entry that pairs a navigation layer with a float time, exposed through
        /// AditionalLayersParams.
        /// </summary>
        [Serializable]
        public class Layers
        {
            public NavigationLayer Layer;
            public float TimeToSwitch;
        }

        /// <summary>
        /// Returns the live serialized list, not a copy.
        /// </summary>
        public List<Layers> AditionalLayersParams
        {
            get { return aditionalLayersParams; }
        }

        public int TrueTurn
        {
            get { return trueTurn; }
        }
        
        public abstract Vector3 StallsSideDirection { get; }

        public abstract Quaternion StallsRotation { get; }

        public abstract GroundRecord.SurfaceType SurfaceType { get; }

        public abstract Vector3 StallsForwardDirection { get; }


        public abstract int MaxRunnerCount(float spacing);

        public abstract ICollection<GameObject> Waypoints { get; }

        public abstract Finish ParticularFinish { get; }

        public abstract NavigationLayer NavLayer { get; }

        public abstract float StartDestinationFactor { get; }

        public abstract float Distance { get; set; }
    }
}

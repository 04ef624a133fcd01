/*
 * Turns a NavigationLayer value into a NavMesh area index by looking up its enum name, or into a
 * one-bit area mask; for example, index 3 gives mask 8.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BelnoRix
{ 
    public static class NavigationLayerManager
    {
        public static int GetAreaMask(NavigationLayer navLayer)
        {
            return 1 << NavMesh.GetAreaFromName(navLayer.ToString());
        }

        public static int GetAreaIndex(NavigationLayer navLayer)
        {
            return NavMesh.GetAreaFromName(navLayer.ToString());
        }
    }
}

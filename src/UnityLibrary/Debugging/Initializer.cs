/*
 * Instantiates the listed prefabs once per run: the first Initializer to wake creates a copy of
 * each non-null entry, logs the null ones and sets a static flag, and any later Initializer
 * removes only its own component and creates nothing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace UnityLibrary.Debugging
{
    public class Initializer : MonoBehaviour
    {
        private static bool initialized = false;

        [UsedImplicitly]
        [SerializeField]
        private List<GameObject> instantiates = new List<GameObject>();

        private void Awake()
        {
            if (Initializer.initialized)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }

            for (var i = 0; i < this.instantiates.Count; i++)
            {
                if (this.instantiates[i] != null)
                {
                    UnityEngine.Object.Instantiate(this.instantiates[i]);
                }
                else
                {
                    Debug.LogWarning(string.Format("Initializer failed to instantiate instantiates[{0}] due to it is null", i));
                }
            }

            // Set after the loop, so an exception during instantiation leaves the flag unset.
            Initializer.initialized = true;
        }
    }
}

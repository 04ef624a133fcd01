/*
 * Applies the inspector frame rate to Application.targetFrameRate when the object wakes.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Debugging
{
    public sealed class FPSSetter : MonoBehaviour
    {
        [UsedImplicitly]
        [SerializeField]
        private int targetFrameRate = 60;

        private void Awake()
        {
            // A non-positive value is reported at warning level but is still applied on the next
            // line.
            this.Check("targetFrameRate", this.targetFrameRate > 0, LogType.Warning);
            Application.targetFrameRate = this.targetFrameRate;
        }
    }
}

/*
 * Marks its object as the finish. Awake sets the tag to "Finish" and makes the collider member a
 * trigger. Any trigger entry whose collider sits under a parent carrying a Runner is passed on to
 * that Runner, together with the finish line's own collider.
 */
using UnityEngine;
using BelnoRix;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    [RequireComponent (typeof(Collider), typeof(Rigidbody))]
    public class FinishLine : OptimizedMonoBehaviour
    {
        void Awake()
        {
            this.tag = "Finish";
            Collider collider = GetComponent<Collider>();
            Rigidbody rigidbody = GetComponent<Rigidbody>();

            this.Check("collider", collider != null, LogType.Warning);
            this.Check("rigidbody", rigidbody != null, LogType.Warning);

            if (this.collider != null)
            {
                this.collider.isTrigger = true;
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            // Only the direct parent of the entering collider is checked, so a Runner must sit
            // exactly one level above the collider that touches the line.
            Transform runnerTransform = collider.transform.parent;
            if (runnerTransform != null)
            {
                Runner runner = runnerTransform.GetComponent<Runner>();
                if (runner != null)
                {
                    runner.OnTriggerEnter(this.collider);
                }
            }
        }
    }
}

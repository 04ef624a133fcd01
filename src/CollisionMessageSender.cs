/*
 * Forwards the collision-enter and trigger-enter events of this Rigidbody object to an assigned
 * MonoBehaviour through SendMessage, using the same method names.
 */
using UnityEngine;
using UnityLibrary.Extensions;

[RequireComponent(typeof(Rigidbody))]
public class CollisionMessageSender : MonoBehaviour
{
    [SerializeField]
    private MonoBehaviour monoBehaviour;

    /// <summary>
    /// A missing target only logs a warning; the forwarding handlers still run.
    /// </summary>
    private void Awake()
    {
        this.Check("monoBehaviour", monoBehaviour != null, LogType.Warning);
    }

    private void OnCollisionEnter(Collision collision)
    {
        monoBehaviour.SendMessage("OnCollisionEnter", collision);
    }

    private void OnTriggerEnter(Collider collider)
    {
        monoBehaviour.SendMessage("OnTriggerEnter", collider);
    }
}

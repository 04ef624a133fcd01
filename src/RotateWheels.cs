/*
 * Spins wheel transforms in proportion to how far the object moved since the previous frame, as a
 * wheel of the given diameter rolling without slipping would.
 */
using System.Linq;
using UnityEngine;

public class RotateWheels : MonoBehaviour
{
    [SerializeField] private bool invertRotate;
    [SerializeField] private float wheelsDiameter = 1f;
    [SerializeField] private Axis axis;
    [SerializeField] private Transform[] wheels;

    private Vector3 rotation;
    private Vector3 lastPosition;

    private enum Axis
    {
        X,
        Y,
        Z
    }

    void Awake()
    {
        float circumference = Mathf.PI * this.wheelsDiameter;

        switch (axis)
        {
            case Axis.X:
                rotation = Vector3.right;
                break;
            case Axis.Y:
                rotation = Vector3.up;
                break;
            case Axis.Z:
                rotation = Vector3.forward;
                break;
            default:
                rotation = Vector3.zero;
                break;
        }
        // Degrees per unit travelled: 360 over the circumference, about 114.6 for a diameter of 1.
        rotation = rotation / circumference * 360f;
        if (invertRotate)
        {
            rotation *= -1f;
        }
        lastPosition = this.transform.position;

        if (wheels == null || !wheels.Any())
        {
            // With no wheels there is nothing to turn, so the per-frame work is switched off.
            base.enabled = false;
        }
    }

    void LateUpdate()
    {
        // The distance is unsigned, so moving backwards turns the wheels the same way;
        // invertRotate only fixes the direction once.
        float distance = Vector3.Distance(lastPosition, this.transform.position);
        lastPosition = this.transform.position;


        foreach (Transform t in wheels)
        {
            t.Rotate(rotation * distance);
        }
    }
}

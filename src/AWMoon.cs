/*
 * Moves the object each frame around a circle of radius orbitRadius in the XZ plane at height 0,
 * turning orbitSpeed radians per second of game time.
 */
using UnityEngine;
using UnityLibrary.Additions;

public class AWMoon : OptimizedMonoBehaviour
{
    [SerializeField] float orbitSpeed = 0.01f;
    [SerializeField] float orbitRadius = 160;
    [SerializeField] float rotationSpeed = -4;

    void Update()
    {
        transform.position = new Vector3(
            orbitRadius * Mathf.Sin(orbitSpeed * Time.time),
            0,
            orbitRadius * Mathf.Cos(orbitSpeed * Time.time)
        );
    }
}

using System;
using UnityEngine;

/// <summary>
/// Follow camera that keeps a damped distance, height and heading behind the target.
/// </summary>
public class SmoothFollow : MonoBehaviour
{

	public Transform target;
	public float distance = 10.0f;
	public float height = 5.0f;
	public float heightDamping = 2.0f;
	public float rotationDamping = 3.0f;
	public float shiftDamping = 2.0f;
	public float distanceDamping = 2.0f;
	public Vector3 lastTargetPos = new Vector3();

	void Start () {
		if (target)
			lastTargetPos = target.transform.position;
	}

	void LateUpdate ()
	{
		// Early out if we don't have a target
		if (!target)
			return;

		// Calculate the current rotation angles
		var wantedRotationAngle = target.eulerAngles.y;
		var wantedHeight = target.position.y + height;
		
		var currentRotationAngle = transform.eulerAngles.y;
		var currentHeight = transform.position.y;
        // Horizontal distance only, so height changes do not affect the distance damping.
        var currentDistanceToT = Vector2.Distance(new Vector2(target.transform.position.x, target.transform.position.z), new Vector2(transform.position.x, transform.position.z));

	    // currentShiftX is damped but never applied to the position.
	    var currentShiftX = target.transform.position.x - lastTargetPos.x;

		// Damp the rotation around the y-axis
		currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

		// Damp the height
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        // Damp distance to target
	    currentDistanceToT = Mathf.Lerp(currentDistanceToT, distance, distanceDamping*Time.deltaTime);

	    // Damp shifting
	    currentShiftX = Mathf.Lerp(currentShiftX, 0, shiftDamping * Time.deltaTime);

        // Convert the angle into a rotation
		var currentRotation = Quaternion.AngleAxis (currentRotationAngle, Vector3.up);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		transform.position = target.position;
		// Moves the camera back along the damped heading rather than the target's real forward
		// direction.
		transform.position -= currentRotation * Vector3.forward * currentDistanceToT;

        // Set the height of the camera
		transform.position = new Vector3 (transform.position.x, currentHeight, transform.position.z);
	    
	    // Always look at the target
		transform.LookAt (target);

	    // Records the target position for the next frame's shift calculation.
	    lastTargetPos = target.transform.position;
	}
}	

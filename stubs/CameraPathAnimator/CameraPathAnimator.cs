// Stand-in for Camera Path Animator (global CameraPathAnimator): moves its animationObject along a path of points over time on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
	public enum animationModes
	{
		once,
		loop
	}

	/// <summary>
	/// The object moved along the path (a camera).
	/// </summary>
	public Transform animationObject;

	/// <summary>
	/// The path in world space, walked at even speed; with no points the object stays where it is.
	/// </summary>
	public List<Vector3> points = new List<Vector3>();

	/// <summary>
	/// Seconds to run the whole path.
	/// </summary>
	public float animationTime = 10f;

	public animationModes animationMode = animationModes.once;
	public bool playOnStart = true;

	private bool playing;
	private float percentage;

	public event Action AnimationFinishedEvent;

	private void Start()
	{
		if (playOnStart)
		{
			Play();
		}
	}

	public void Play()
	{
		playing = true;
		UpdatePosition();
	}

	/// <summary>
	/// Stops and rewinds to the start of the path.
	/// </summary>
	public void Stop()
	{
		playing = false;
		percentage = 0f;
	}

	public void Seek(float value)
	{
		percentage = Mathf.Clamp01(value);
		UpdatePosition();
	}

	private void Update()
	{
		if (!playing)
		{
			return;
		}
		percentage += animationTime > 0f ? Time.deltaTime / animationTime : 1f;
		if (percentage < 1f)
		{
			UpdatePosition();
			return;
		}
		if (animationMode == animationModes.loop)
		{
			percentage -= Mathf.Floor(percentage);
			UpdatePosition();
			return;
		}
		percentage = 1f;
		playing = false;
		UpdatePosition();
		AnimationFinishedEvent?.Invoke();
	}

	private void UpdatePosition()
	{
		if (animationObject == null || points.Count == 0)
		{
			return;
		}
		var total = 0f;
		for (var i = 1; i < points.Count; i++)
		{
			total += Vector3.Distance(points[i - 1], points[i]);
		}
		var distance = percentage * total;
		for (var i = 1; i < points.Count; i++)
		{
			var step = Vector3.Distance(points[i - 1], points[i]);
			if (distance <= step && step > 0f)
			{
				animationObject.position = Vector3.Lerp(points[i - 1], points[i], distance / step);
				animationObject.LookAt(points[i]);
				return;
			}
			distance -= step;
		}
		animationObject.position = points[points.Count - 1];
	}
}

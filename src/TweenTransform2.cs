/*
 * Extends NGUI's TweenTransform with per-axis position freezing and progress callbacks. Each
 * update blends position and scale linearly and rotation by Slerp toward to, starting from from or
 * from the pose captured on the first update. It then runs every EventData delegate whose Progress
 * was just crossed.
 */
using System;
using System.Linq;

using UnityEngine;

[AddComponentMenu("NGUI/Tween/Tween Transform 2")]
public class TweenTransform2 : TweenTransform
{
	[System.Serializable]
	public class EventData
	{
		public EventDelegate Delegate;

		[Range(0.0f, 1.0f)]
		public float Progress = 1.0f;
	}

	public bool freezePositionX;
	public bool freezePositionY;
	public bool freezePositionZ;

	public EventData[] events = new EventData[0];

	private Transform myTransform;
	private Vector3 myPosition;
	private Quaternion myRotation;
	private Vector3 myScale;

	private float lastFactor = -1f;

	/// <summary>
	/// Tween the value.
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to != null)
		{
			// Snapshot taken once, at the first update with a target; tweens without from always
			// start from it.
			if (myTransform == null)
			{
				myTransform = transform;
				myPosition = myTransform.position;
				myRotation = myTransform.rotation;
				myScale = myTransform.localScale;
			}

			// A frozen axis uses the current coordinate at both ends, so it stays put.
			Vector3 toPosition = new Vector3(freezePositionX ? myTransform.position.x : to.position.x, freezePositionY ? myTransform.position.y : to.position.y, freezePositionZ ? myTransform.position.z : to.position.z);

			if (from != null)
			{
				Vector3 fromPosition = new Vector3(freezePositionX ? myTransform.position.x : from.position.x, freezePositionY ? myTransform.position.y : from.position.y, freezePositionZ ? myTransform.position.z : from.position.z);

				myTransform.position = fromPosition * (1f - factor) + toPosition * factor;
				myTransform.localScale = from.localScale * (1f - factor) + to.localScale * factor;
				myTransform.rotation = Quaternion.Slerp(from.rotation, to.rotation, factor);
			}
			else
			{
				myTransform.position = myPosition * (1f - factor) + toPosition * factor;
				myTransform.localScale = myScale * (1f - factor) + to.localScale * factor;
				myTransform.rotation = Quaternion.Slerp(myRotation, to.rotation, factor);
			}

			if (parentWhenFinished && isFinished) myTransform.parent = to;
		}

		float tempFactor = tweenFactor;

		if (events != null && events.Any())
		{
			// Fires when tweenFactor, not the factor argument, moves from below Progress to at or
			// above it; lastFactor starts at -1, so Progress 0 fires on the first update. Example:
			// Progress 0.5 fires for 0.4 then 0.6, and a later 0.7 does not.
			EventDelegate.Execute
					(
						events
						.Where(
							evendData => 
							evendData != null && evendData.Delegate != null && tempFactor >= evendData.Progress && lastFactor < evendData.Progress
						)
						.Select(d => d.Delegate)
						.ToList()
					);
		}

		lastFactor = tempFactor;
	}
}

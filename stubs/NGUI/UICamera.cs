// Stand-in for NGUI's UICamera (event mask kept; the host and tests click, press and drag objects through Click, Press and Drag).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public LayerMask eventReceiverMask = -1;

	/// <summary>Where the last press or drag met its object, in world space (NGUI: the raycast's hit).</summary>
	public static Vector3 lastWorldPosition;

	/// <summary>
	/// Clicks an object as a touch would: it gets "OnClick" (its UIButton then runs onClick). Returns false,
	/// sending nothing, when the object is inactive or its button is disabled (NGUI turns that collider off).
	/// </summary>
	public static bool Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled)
		{
			return false;
		}
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>A touch down and up at a world point of the object's widget: "OnPress" true and false, then the click.</summary>
	public static bool Press(GameObject go, Vector3 point)
	{
		return Drag(go, point, point);
	}

	/// <summary>
	/// A touch down at a world point of the object's widget, moved to another ("OnDrag" with the move) and lifted there.
	/// Returns false, sending nothing, where Click would, or when the point is off the widget (its collider in NGUI).
	/// </summary>
	public static bool Drag(GameObject go, Vector3 from, Vector3 to)
	{
		UIWidget widget = go != null ? go.GetComponent<UIWidget>() : null;
		UIButton button = widget != null ? go.GetComponent<UIButton>() : null;
		if (widget == null || !go.activeInHierarchy || (button != null && !button.isEnabled))
		{
			return false;
		}
		Vector3 local = widget.transform.InverseTransformPoint(from);
		Vector3[] corners = widget.localCorners;
		if (local.x < corners[0].x || local.x > corners[2].x || local.y < corners[0].y || local.y > corners[2].y)
		{
			return false;
		}
		lastWorldPosition = from;
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (to != from)
		{
			lastWorldPosition = to;
			go.SendMessage("OnDrag", (Vector2)(to - from), SendMessageOptions.DontRequireReceiver);
		}
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		return to != from || Click(go);
	}
}

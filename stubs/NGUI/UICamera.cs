// Stand-in for NGUI's UICamera (event mask kept; the host and tests click objects through Click).
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public LayerMask eventReceiverMask = -1;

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
}

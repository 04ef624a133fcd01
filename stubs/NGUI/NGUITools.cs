// Stand-in for NGUI's NGUITools, NGUIMath and RealTime (camera lookup, widget bounds, unscaled time).
using UnityEngine;

public static class NGUITools
{
	/// <summary>The camera that draws the layer: the main camera if it does, else the first enabled one that does.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera cam = Camera.main;
		if (cam != null && (cam.cullingMask & mask) != 0)
		{
			return cam;
		}
		foreach (Camera c in Camera.allCameras)
		{
			if (c != null && c.enabled && (c.cullingMask & mask) != 0)
			{
				return c;
			}
		}
		return null;
	}
}

public static class NGUIMath
{
	/// <summary>Bounds of the active widgets under (and on) t, in t's local space; empty at zero if none.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform t)
	{
		Vector3 min = Vector3.zero, max = Vector3.zero;
		bool any = false;
		foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
		{
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 p = t.InverseTransformPoint(corner);
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}
}

public static class RealTime
{
	public static float time
	{
		get { return Time.realtimeSinceStartup; }
	}

	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}

using UnityEngine;

namespace UnityLibrary.Debuging
{
	/// <summary>
	/// IMGUI rows for debug panels laid out by hand.
	/// </summary>
	public static class GuiDebugHelper
	{
		/// <summary>
		/// Draws a one-line label at (x, y); widens contentWidth to fit it and returns its height.
		/// </summary>
		public static float GUILabel(string text, float x, float y, float width, ref float contentWidth)
		{
			var size = GUI.skin.label.CalcSize(new GUIContent(text));
			GUI.Label(new Rect(x, y, Mathf.Max(width, size.x), size.y), text);
			contentWidth = Mathf.Max(contentWidth, x + size.x);
			return size.y;
		}

		public static bool GUIButton(string text, float x, float y, float width)
		{
			return GUI.Button(new Rect(x, y, width, 25f), text);
		}
	}
}

// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIContent; headless: nothing is drawn, controls return their inputs).
using System;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	public enum FontStyle
	{
		Normal, Bold, Italic, BoldAndItalic
	}

	public class GUIContent
	{
		public string text { get; set; } = "";

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public FontStyle fontStyle { get; set; }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public Font font { get; set; }

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			fontStyle = other.fontStyle;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			font = other.font;
		}

		// No font metrics headless: an estimate of 0.6 em a character and 1.25 em a line (the default font is 13 px).
		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 13f;
			var lines = (content != null && content.text != null ? content.text : "").Split('\n');
			int longest = 0;
			foreach (var l in lines)
			{
				longest = Math.Max(longest, l.Length);
			}
			return new Vector2((float)Math.Ceiling(longest * size * 0.6f), (float)Math.Ceiling(lines.Length * size * 1.25f));
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle toggle { get; set; } = new GUIStyle();
		public GUIStyle textField { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter };
	}

	// The event of the OnGUI pass in progress; no pass runs headless, so there is none.
	public class Event
	{
		public static Event current { get { return null; } }
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = new GUISkin();
		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text) { }

		// Nobody clicks headless.
		public static bool Button(Rect position, string text) { return false; }

		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static string TextField(Rect position, string text) { return text; }

		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
		{
			return value;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }
		public static void BeginClip(Rect position) { }
		public static void EndClip() { }

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			// Calls the window function at once, inside this call, with the given id; Unity
			// instead calls window functions later in the GUI pass. The rect comes back unchanged,
			// since nothing drags the window headless.
			func(id);
			return clientRect;
		}
	}
}

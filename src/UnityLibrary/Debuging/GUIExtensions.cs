/*
 * Draws IMGUI caption-and-field rows. Field draws the caption in the left captionWidth pixels and
 * hands back the remaining strip, in which each Get method draws its control and writes the edited
 * value back through ref. Being immediate-mode, each method must be called on every OnGUI pass,
 * with the caller keeping the value between passes.
 */
using System.Globalization;
using UnityEngine;

namespace UnityLibrary.Debuging
{
	/// <summary>
	/// IMGUI edit rows for the debug screens: a caption, then the field. Each returns whether the
	/// edited value now differs from current.
	/// </summary>
	public static class GUIExtensions
	{
		public static bool GetString(Rect rect, string caption, ref string value, string current, float captionWidth = 150)
		{
			value = GUI.TextField(Field(rect, caption, captionWidth), value ?? string.Empty);
			return value != current;
		}

		public static bool GetInt(Rect rect, string caption, ref int value, int current, float captionWidth = 150)
		{
			int parsed;
			// Text that fails to parse leaves value unchanged. Because the field is redrawn from
			// value on every pass, a lone "-" typed before any digits is replaced by the old
			// number on the next pass.
			if (int.TryParse(GUI.TextField(Field(rect, caption, captionWidth), value.ToString(CultureInfo.InvariantCulture)), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
			{
				value = parsed;
			}
			return value != current;
		}

		public static bool GetFloat(Rect rect, string caption, ref float value, float current, float captionWidth = 150)
		{
			float parsed;
			// Typing "1." parses as 1, so the next pass draws "1" and the trailing dot vanishes;
			// the text is rebuilt from value on every pass.
			if (float.TryParse(GUI.TextField(Field(rect, caption, captionWidth), value.ToString(CultureInfo.InvariantCulture)), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				value = parsed;
			}
			return value != current;
		}

		public static bool GetToggle(Rect rect, string caption, ref bool value, bool current)
		{
			value = GUI.Toggle(rect, value, caption);
			return value != current;
		}

		public static bool GetPopup<T>(GuiComboBox<T> comboBox, Rect rect, string caption, ref T value, T current, float captionWidth = 150)
		{
			// A null combo box draws nothing and reports no change.
			return comboBox != null && comboBox.GetPopup(rect, caption, ref value, current, captionWidth);
		}

		private static Rect Field(Rect rect, string caption, float captionWidth)
		{
			GUI.Label(new Rect(rect.x, rect.y, captionWidth, rect.height), caption);
			return new Rect(rect.x + captionWidth, rect.y, rect.width - captionWidth, rect.height);
		}
	}
}

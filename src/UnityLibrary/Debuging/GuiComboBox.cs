using System.Collections.Generic;
using UnityEngine;

namespace UnityLibrary.Debuging
{
	/// <summary>
	/// IMGUI drop-down: a caption, a button showing the selected item and, while open, a button
	/// per item below it.
	/// </summary>
	public class GuiComboBox<T>
	{
		private readonly Dictionary<T, GUIContent> items;
		private bool isOpen;

		public GuiComboBox(Dictionary<T, GUIContent> items)
		{
			this.items = items ?? new Dictionary<T, GUIContent>();
		}

		/// <summary>
		/// Returns whether selected now differs from current.
		/// </summary>
		public bool GetPopup(Rect rect, string caption, ref T selected, T current, float captionWidth = 150)
		{
			GUI.Label(new Rect(rect.x, rect.y, captionWidth, rect.height), caption);
			var button = new Rect(rect.x + captionWidth, rect.y, rect.width - captionWidth, rect.height);
			GUIContent content;
			if (GUI.Button(button, items.TryGetValue(selected, out content) && content != null ? content.text : selected.ToString()))
			{
				isOpen = !isOpen;
			}
			if (isOpen)
			{
				foreach (var item in items)
				{
					button.y += rect.height;
					if (GUI.Button(button, item.Value != null ? item.Value.text : item.Key.ToString()))
					{
						selected = item.Key;
						isOpen = false;
					}
				}
			}
			return !EqualityComparer<T>.Default.Equals(selected, current);
		}
	}
}

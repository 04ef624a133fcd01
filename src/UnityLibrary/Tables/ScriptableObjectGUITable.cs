/*
 * Draws a table in an immediate-mode debug GUI: a box titled with the table name and record count,
 * then a scroll view where each record that implements IGuiDebug draws itself, stacked top to
 * bottom. The size hint reported to the caller grows with the records' own hints but never drops
 * below 200 by 300.
 */
using System;
using System.Linq;
using BelnoRix;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Additions;
namespace UnityLibrary.Tables
{
	[Serializable]
	public abstract class ScriptableObjectGUITable<TRecord, TInfo> : ScriptableObjectTable<TRecord, TInfo>, IGuiDebug where TRecord : IRecord<TInfo>
	{
		protected abstract string GuiTableName { get; }

		private Vector2 guiSizeHint = new Vector2(200, 300);
		private Vector2 scrollVector = Vector2.zero;
		private Vector2 viewportSize = Vector2.zero;

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			viewportSize = viewport.size;
			GUI.Box(viewport, string.Format("{0} [{1}]:", GuiTableName, Records.Count()));
			GuiWindowFunction(viewport);

		}

		private void GuiWindowFunction(Rect viewport)
		{
			var contentPos = new Rect();

			foreach (var record in Records.OfType<IGuiDebug>())
			{
				if (record != null)
				{
					// Content is as wide as the widest record and as tall as all records stacked.
					contentPos.width = Mathf.Max(contentPos.width, record.GuiSizeHint.x);
					contentPos.height += record.GuiSizeHint.y;
				}
			}

			// Example: records hinting 150x100 and 250x120 give content 250x220 and a size hint of
			// 250x300.
			guiSizeHint.x = Mathf.Max(200, contentPos.width);
			guiSizeHint.y = Mathf.Max(300, contentPos.height);

			// The scroll view starts 20 pixels below the viewport top, leaving the title row of
			// the box visible.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20, viewportSize.x, viewportSize.y - 20), scrollVector, contentPos);
			float offsetY = 0;
			foreach (var record in Records.OfType<IGuiDebug>())
			{
				if (record != null)
				{
					// Rects are in the scroll view's content space, so every record starts at x 0.
					record.UpdateGui(new Rect(0, offsetY, record.GuiSizeHint.x, record.GuiSizeHint.y));
					offsetY += record.GuiSizeHint.y;
				}
			}

			GUI.EndScrollView();
		}
	}
}

/*
 * Maps a named color to an id, exposes it through Info and prints id, name and color on a debug
 * label.
 */
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    [Serializable]
    public class ColorRecord : BaseNamedRecord<ColorRecord, ColorRecord.Info>, IGuiDebug
    {
        #region Fields
        [SerializeField]
        protected Color color = Color.white;
        #endregion

        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public ColorRecord()
        {
            info = new Info(this);
        }

        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            GUIContent lContent = new GUIContent();
            lContent.text = string.Format("{0}) name = '{1}'; color = '{2}'", id, name, color);
            // Keeps the rendered text width as the size hint so the debug row fits the label.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(lContent).x);

            GUI.Label(viewport, lContent.text);
        }
        #endregion

        #region Nested classes
        public class Info : BaseNamedRecord<ColorRecord, Info>.Info
        {
            public Info(ColorRecord record) : base(record) { }

            /// <summary>
            /// Color is a struct, so callers get a copy and cannot change the record through it.
            /// </summary>
            public Color Color { get { return record.color; } }
        }
        #endregion
    }
}

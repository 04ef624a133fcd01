/*
 * Describes a country by key, name, icon sprite name and a resourced texture, drawn as one debug
 * label and exposed read-only through Info. CountryTable.Free releases each record's texture by
 * calling Info.Free.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    [Serializable]
    public class CountryRecord : BaseNamedRecord<CountryRecord, CountryRecord.Info>, IGuiDebug
    {
        /// <summary>
        /// key and spriteName are protected, so subclasses can reach them; the texture stays
        /// private to this class.
        /// </summary>
        [SerializeField]
        protected string key;
        [SerializeField]
        protected string spriteName;
        [SerializeField]
        private ResourcedTexture texture = new ResourcedTexture();

        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public CountryRecord()
        {
            info = new Info(this);
        }

        #region IGuiDebug implementations

        Vector2 IGuiDebug.GuiSizeHint
        {
            get
            {
                return guiSizeHint;
            }
        }
        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // A null icon name or an unloaded texture prints "---"; the width of the finished text
            // is then stored as the size hint.
            guiContent.text = string.Format("'{0}'>{1}) name = '{2}'; icon = '{3}'; texture = '{4}'",
                key,
                id,
                name,
                spriteName != null ? spriteName : "---",
                texture != null && texture.Object != null ? texture.Object.name : "---");
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

        #endregion

        new public class Info : BaseNamedRecord<CountryRecord, Info>.Info
        {
            public Info(CountryRecord record) : base(record) { }

            public string SpriteName { get { return record.spriteName; } }

            public string Key { get { return record.key; } }

            /// <summary>
            /// Read on each access from the record's ResourcedTexture, so it follows that object's
            /// current state.
            /// </summary>
            public Texture Texture { get { return record.texture.Object; } }

            /// <summary>
            /// Called for each record from CountryTable.Free, after the base table release.
            /// </summary>
            public void Free()
            {
                record.texture.Free();
                record.texture.Free();
            }
        }
    }
}

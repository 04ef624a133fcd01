/*
 * Describes a jockey shirt by a name, an icon sprite and four resourced mask textures, shown as
 * one debug label and exposed through the nested Info. JockeyShirtTable calls Info.Free on each
 * record, so all four textures are released together.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    [Serializable]
    public class JockeyShirtRecord : BaseRecord<JockeyShirtRecord, JockeyShirtRecord.Info>, IGuiDebug
    {
        /// <summary>
        /// The record base is unnamed, so the shirt keeps its own name field; name and spriteName
        /// start empty rather than null.
        /// </summary>
        [SerializeField]
        protected string name = string.Empty;
        [SerializeField]
        protected string spriteName = string.Empty;
        /// <summary>
        /// All four textures are resourced: Info hands out their loaded Object, and Free releases
        /// them.
        /// </summary>
        [SerializeField]
        ResourcedTexture maskTexture = new ResourcedTexture();
        [SerializeField]
        ResourcedTexture invertedMaskTexture = new ResourcedTexture();
        [SerializeField]
        ResourcedTexture iconMaskTexture = new ResourcedTexture();
        [SerializeField]
        ResourcedTexture invertedIconMaskTexture = new ResourcedTexture();

        /// <summary>
        /// The width is replaced by the measured label width on each UpdateGui call; the height
        /// stays 20.
        /// </summary>
        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public JockeyShirtRecord()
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
            // A null icon name and any unloaded texture print "---", so one line shows which of
            // the four masks are loaded.
            guiContent.text = string.Format("{0}) name = '{1}'; icon = '{2}', maskTexture = '{3}', invertedMaskTexture = '{4}', iconMaskTexture = '{5}', invertedIconMaskTexture = '{6}'",
                id,
                name,
                spriteName != null ? spriteName : "---",
                maskTexture != null && maskTexture.Object != null ? maskTexture.Object.name : "---",
                invertedMaskTexture != null && invertedMaskTexture.Object != null ? invertedMaskTexture.Object.name : "---",
                iconMaskTexture != null && iconMaskTexture.Object != null ? iconMaskTexture.Object.name : "---",
                invertedIconMaskTexture != null && invertedIconMaskTexture.Object != null ? invertedIconMaskTexture.Object.name : "---");
            // The rounded-up text width, read back through GuiSizeHint.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

        #endregion

        new public class Info : BaseRecord<JockeyShirtRecord, Info>.Info
        {
            public Info(JockeyShirtRecord record) : base(record) { }

            public string Name { get { return record.name; } }

            public string SpriteName { get { return record.spriteName; } }

            /// <summary>
            /// The texture getters read the record's ResourcedTexture on every access, so they
            /// follow its current state.
            /// </summary>
            public Texture MaskTexture { get { return record.maskTexture.Object; } }
            public Texture InvertedMaskTexture { get { return record.invertedMaskTexture.Object; } }
            public Texture IconMaskTexture { get { return record.iconMaskTexture.Object; } }
            public Texture InvertedIconMaskTexture { get { return record.invertedIconMaskTexture.Object; } }

            /// <summary>
            /// Releases all four textures; JockeyShirtTable.Free calls this for every record after
            /// the base table release.
            /// </summary>
            public void Free()
            {
                record.maskTexture.Free();
                record.invertedMaskTexture.Free();
                record.iconMaskTexture.Free();
                record.invertedIconMaskTexture.Free();
            }
        }
    }
}

/*
 * Describes a dog jacket by id, icon sprite name, main colour and a resourced texture. It is shown
 * as one debug label and exposed read-only through Info, whose Free releases the texture.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    /// <summary>
    /// Built on the unnamed record base, so the debug label shows only the id before the icon,
    /// colour and texture.
    /// </summary>
    [Serializable]
    public class DogJacketRecord : BaseRecord<DogJacketRecord, DogJacketRecord.Info>, IGuiDebug
    {
        [SerializeField]
        protected string spriteName;
        [SerializeField]
        Color mainColor;
        [SerializeField]
        ResourcedTexture texture = new ResourcedTexture();

        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public DogJacketRecord()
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
            // mainColor prints through Color's own formatting; a null icon name or an unloaded
            // texture prints "---".
            guiContent.text = string.Format("{0}) icon = '{1}', mainColor = '{2}'; texture = '{3}'", 
                id,
                spriteName != null ? spriteName : "---",
                mainColor,
                texture != null && texture.Object != null ? texture.Object.name : "---");
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

        #endregion

        new public class Info : BaseRecord<DogJacketRecord, Info>.Info
        {
            public Info(DogJacketRecord record) : base(record) { }

            public string SpriteName { get { return record.spriteName; } }

            public Color MainColor { get { return record.mainColor; } }

            /// <summary>
            /// Typed as Texture2D, unlike the Texture returned by the other records' Info.
            /// </summary>
            public Texture2D Texture { get { return record.texture.Object; } }

            public void Free()
            {
                record.texture.Free();
            }
        }
    }
}

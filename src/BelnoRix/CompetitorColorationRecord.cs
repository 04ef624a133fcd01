/*
 * Defines serializable table records and the read-only Info views that are handed out for them.
 * Two generic bases hold the persisted fields: BaseRecord holds only an id, and BaseNamedRecord
 * holds an id and a name. Each concrete record's constructor creates its Info over itself. The
 * Info getters read the record's fields on every access, so later changes to the record show
 * through the view. Every record also implements IGuiDebug: UpdateGui formats one label line from
 * the fields and stores its measured width in guiSizeHint, which GuiSizeHint then reports.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public class CompetitorColorationRecord : BaseRecord<CompetitorColorationRecord, CompetitorColorationRecord.Info >, IGuiDebug 
    {
        public class Info : BaseRecord<CompetitorColorationRecord, CompetitorColorationRecord.Info>.Info
        {
            public Info(CompetitorColorationRecord record) : base(record)
            {

            }

            public string Name
			{
				get { return record.name; }
			}

            public string SpriteName
			{
				get { return record.spriteName; }
			}

            public Texture2D Texture
            {
                get { return record.texture.Object; }
            }

            public Texture2D IconTexture
            {
                get {return record.iconTexture.Object; }
            }

            /// <summary>
            /// Free is called on the record's own wrappers, not on copies, so it affects every
            /// holder of this record and every Info over it, not only this view.
            /// </summary>
            public void Free()
            {
                    record.texture.Free();
                    record.iconTexture.Free();
            }
        }

		[SerializeField]
		protected string spriteName;

        [SerializeField]
        protected string name = string.Empty;

        [SerializeField]
        private ResourcedTexture texture = new ResourcedTexture();

        [SerializeField]
        private ResourcedTexture iconTexture = new ResourcedTexture();

        /// <summary>
        /// UpdateGui only rewrites the width; the height stays at 20, and 300 is the width reported
        /// before the first draw.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2(300, 20.0f);

        public CompetitorColorationRecord()
        {
            // Every record constructor in this file must set info, because the bases leave it
            // null; without this line InfoData and IRecord.Info would return null.
            info = new Info(this);
        }

        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // Each texture name falls back to '---' when its wrapper or its Object is null, so the
            // debug row never dereferences a missing texture. For example, it can produce "5) name
            // = 'Red'; icon = '---', texture = '---', iconTexture = '---'".
            guiContent.text = string.Format("{0}) name = '{1}'; icon = '{2}', texture = '{3}', iconTexture = '{4}'", id, name, spriteName??"---", (texture != null && texture.Object != null) ? texture.Object.name : "---", (iconTexture != null && iconTexture.Object != null) ? iconTexture.Object.name : "---");
            // The formatted text is measured with the label style and rounded up, so 412.3 px
            // becomes 413 and the next layout reserves the full width.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }
    }

    [Serializable]
    public class GroundRecord : BaseRecord<GroundRecord, GroundRecord.Info>, IGuiDebug
    {
        public enum SurfaceType
        {
            /// <summary>
            /// Undefined is -1, so the field default sits outside the numbered surfaces: Turf is 0,
            /// Dirt is 1 and Polytrack is 2.
            /// </summary>
            Undefined = -1,
            Turf,
            Dirt,
			Polytrack
        }

        public class Info : BaseRecord<GroundRecord, GroundRecord.Info>.Info
        {
            public Info(GroundRecord record) : base(record)
            {

            }

            public string Name
			{
				get { return record.name; }
			}

            public string SpriteName
			{
				get { return record.spriteName; }
			}

            public Color Color
            {
                get { return record.color; }
            }

            public SurfaceType SurfaceType
            {
                get { return record.surfaceType; }
            }
        }

		[SerializeField]
		protected string spriteName;

        [SerializeField]
        protected string name = string.Empty;

        [SerializeField]
        protected SurfaceType surfaceType = SurfaceType.Undefined;

        [SerializeField]
        protected Color color = Color.white;

        private Vector2 guiSizeHint = new Vector2(300, 20.0f);

        public GroundRecord()
        {
            info = new Info(this);
        }

        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // surfaceType and color are formatted through their own ToString, so the row shows the
            // enum name and Unity's RGBA text for the color.
            guiContent.text = string.Format("{0}) name = '{1}'; surfaceType = '{2}'; icon = '{3}'; color = '{4}'", id, name, surfaceType, (spriteName??"---"), color);
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }
    }

    [Serializable]
    public abstract class IconKeyedRecord : BaseNamedRecord<IconKeyedRecord, IconKeyedRecord.Info>, IGuiDebug
    {
        public class Info : BaseNamedRecord<IconKeyedRecord, Info>.Info
        {
            public Info(IconKeyedRecord record) : base(record)
            {

            }

            public string SpriteName
            {
                get { return record.spriteName; }
            }

            public string Key
            {
                get { return record.key; }
            }
        }

        [SerializeField]
        protected string key;

        [SerializeField]
        protected string spriteName;

        private Vector2 guiSizeHint = new Vector2(300, 20.0f);

        public IconKeyedRecord()
        {
            info = new Info(this);
        }

        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // A null spriteName is shown as '---'. An empty spriteName prints as '' instead.
            guiContent.text = string.Format("'{0}'>{1}) name = '{2}'; icon = '{3}'", key, id, name, spriteName ?? "---");
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }
    }

    [Serializable]
    public abstract class IconRecord : BaseNamedRecord<IconRecord, IconRecord.Info>, IGuiDebug
    {
        public class Info : BaseNamedRecord<IconRecord, IconRecord.Info>.Info
        {
            public Info(IconRecord record) : base(record)
            {

            }

            public string SpriteName
            {
                get { return record.spriteName; }
            }
        }

        protected virtual bool IsIdEditable {get{return false;}}

        [SerializeField]
        protected string spriteName;

        private Vector2 guiSizeHint = new Vector2(300, 20.0f);

        public IconRecord()
        {
            info = new Info(this);
        }

        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // This row is the same as the IconKeyedRecord row but without the leading key.
            guiContent.text = string.Format("{0}) name = '{1}'; icon = '{2}'", id, name, spriteName ?? "---");
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }
    }

    [Serializable]
    public abstract class NamedRecord : BaseNamedRecord<NamedRecord, NamedRecord.Info>, IGuiDebug
    {
        public class Info : BaseNamedRecord<NamedRecord, NamedRecord.Info>.Info
        {
            public Info(NamedRecord record) : base(record)
            {

            }
        }

        public NamedRecord()
        {
            info = new Info(this);
        }

        protected virtual bool IsIdEditable
        {
            get { return false; }
        }

        private Vector2 guiSizeHint = new Vector2(300, 20.0f);
        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var guiContent = new GUIContent();
            // Named records carry no extra fields, so the row shows only the id and the name.
            guiContent.text = string.Format("{0}) name = '{1}'", id, name);
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

    }

    [Serializable]
    public abstract class BaseNamedRecord<T, TInfo> : IRecord<TInfo>
        where T : BaseNamedRecord<T, TInfo>
        where TInfo : BaseNamedRecord<T, TInfo>.Info
    {
        public class Info
        {
            /// <summary>
            /// The record is held as a reference, not a copy, so each getter returns the field's
            /// current value.
            /// </summary>
            protected readonly T record;
            public Info(T record)
            {
                this.record = record;
            }

            public long Id
            {
                get  { return record.id; }
            }

            public string Name
			{
				get { return record.name; }
			}
        }

        [SerializeField]
        protected long id = -1;

        [SerializeField]
        protected string name = string.Empty;
        protected TInfo info;

        protected BaseNamedRecord()
        {
	    }

        public long Id { get { return id; } set { id = value; } }

        /// <summary>
        /// The explicit interface member and InfoData return the same instance.
        /// </summary>
        TInfo IRecord<TInfo>.Info { get { return info; } }

        public TInfo InfoData
        {
            get { return info; }
        }
    }

    [Serializable]
    public abstract class BaseRecord<T, TInfo> : IRecord<TInfo>
        where T : BaseRecord<T, TInfo>
        where TInfo : BaseRecord<T, TInfo>.Info
    {
        public class Info
        {
            protected readonly T record;
            public Info(T record)
            {
                this.record = record;
            }

            public long Id
            {
                get  { return record.id; }
            }
        }

        [SerializeField]
        protected long id = -1;

        protected TInfo info;

        protected BaseRecord()
        {
    	}

        public long Id { get { return id; } set { id = value; } }

        TInfo IRecord<TInfo>.Info { get { return info; } }

        public TInfo InfoData
        {
            get { return info; }
        }
    }
}

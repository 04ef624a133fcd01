/*
 * Holds three text assets for one named constants entry and gives read-only access to them through
 * Info; the debug label shows only the test data.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    [Serializable]
    public sealed class ConstantsRecord : BaseNamedRecord<ConstantsRecord, ConstantsRecord.Info>, IGuiDebug
    {
        [SerializeField]
        TextAsset testData;
        [SerializeField]
        TextAsset racecourseContextsData;
        [SerializeField]
        TextAsset liveOddsFakeData;

        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public ConstantsRecord()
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
            // The test text is normalized and its newlines are turned into spaces so it fits on
            // one label row; with no asset the field is empty.
            guiContent.text = string.Format("{0}) name = '{1}'; testData = '{2}'",
                id,  
                name,
                testData != null ? testData.text.NormalizeMessage().Replace('\n', ' ') : string.Empty);
            // The rounded-up label width becomes the size hint read through GuiSizeHint.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }

        #endregion

        new public class Info : BaseNamedRecord<ConstantsRecord, Info>.Info
        {
            public Info(ConstantsRecord record) : base(record) { }

            /// <summary>
            /// Each getter returns the record's current asset reference on every access.
            /// </summary>
            public TextAsset TestData { get { return record.testData; } }

            public TextAsset RacecourseContextsData { get { return record.racecourseContextsData; } }

            public TextAsset LiveOddsFakeData { get { return record.liveOddsFakeData; } }
        }
    }
}

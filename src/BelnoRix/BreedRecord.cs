/*
 * Describes a breed by id, name and country id. Info exposes the country id, and the id is
 * resolved to a country name only when the debug label is drawn.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class BreedRecord : BaseNamedRecord<BreedRecord, BreedRecord.Info>, IGuiDebug
    {
        /// <summary>
        /// Kept as a string key into CountryTable; "-1" is what is looked up and shown when the
        /// asset sets no value.
        /// </summary>
        [SerializeField]
        string countryId = "-1";

        private Vector2 guiSizeHint = new Vector2(100f, 20f);

        public BreedRecord()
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
            // Looked up in CountryTable on every draw; a null result prints "---" instead of a
            // name.
            IconKeyedRecord.Info country = TablesManager.Instance.GetRecord<CountryTable, IconKeyedRecord.Info>(countryId);
            var guiContent = new GUIContent();
            guiContent.text = string.Format("{0}) name = '{1}'; country({2}) = '{3}'",
                id,
                name,
                countryId,
                country != null ? country.Name : "---");
            // The rounded-up label width becomes the size hint for the next layout.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiContent).x);
            GUI.Label(viewport, guiContent.text);
        }
        #endregion

        new public class Info : BaseNamedRecord<BreedRecord, Info>.Info
        {
            public Info(BreedRecord record) : base(record) { }

            public string CountryId { get { return record.countryId; } }
        }
    }
}

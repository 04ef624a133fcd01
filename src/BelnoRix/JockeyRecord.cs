/*
 * Jockey entry built on PersonRecord that keeps the person data unchanged and names its serialized
 * section "JockeyRecord". It adds a one-line debug view that resolves the country id through
 * CountryTable and widens its width hint to fit the drawn text.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [System.Serializable]
    public sealed class JockeyRecord: PersonRecord, IGuiDebug
    {
        #region Fields
        private Vector2 guiSizeHint = new Vector2( 300, 20 );
        #endregion

        #region Constructors
        public JockeyRecord()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Supplies "JockeyRecord" in place of the inherited section name.
        /// </summary>
        protected override string SerializationName
        {
            get { return "JockeyRecord"; }
        }
        #endregion
        
        #region Methods
        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }
        
        void IGuiDebug.UpdateGui( Rect viewport )
        {
            // The country is resolved only in CountryTable; when no record is found, the line
            // shows "---" after the raw country id.
            IconKeyedRecord.Info country = TablesManager.Instance.GetRecord<CountryTable, IconKeyedRecord.Info>( countryId );
            
            GUIContent content = new GUIContent();
            content.text = string.Format( "{0}) name = '{1}'; country('{2}') = '{3}'", 
                                          id, name, 
                                          countryId, ( country != null ) ? country.Name : "---" );
            
            // Only the width follows the measured text; the height of 20 set at construction
            // stays.
            guiSizeHint.x = Mathf.CeilToInt( GUI.skin.label.CalcSize( content ).x );
            GUI.Label( viewport, content.text );
        }
        #endregion
        #endregion
    }
}

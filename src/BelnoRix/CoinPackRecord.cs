/*
 * Describes a coin pack with a string key, a coin count, a bonus percent and a linked purchase id,
 * written to and read from a keyed serializer. Its numeric id is derived from the key. Loading
 * reads the key, coin count and sale into locals and commits them only through a transaction
 * success handler. The table copies coin count and sale between records by position through
 * Load(CoinPackRecord). The debug GUI looks up the purchase id in the purchase table for display.
 */
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public class CoinPackRecord : BaseNamedRecord<CoinPackRecord, CoinPackRecord.Info>, IDataSerializable, IGuiDebug, IReadDataSerializable
    {
        #region Fields
        [SerializeField]
        protected string key;

        [SerializeField]
        protected int coinCount;

        [SerializeField]
        protected int sale;

        [SerializeField]
        protected long purchaseId = -1;
        #endregion

        #region Serialization
        /// <summary>
        /// Stored names differ from field names: the key is written as "id", sale as "addedPercent"
        /// and purchaseId as "description".
        /// </summary>
        const string KeyName = "id";
        const string SerializationName = "CoinPackRecord";
        const string CoinCountName = "coins";
        const string SaleName = "addedPercent";
        const string PurchaseIdName = "description";
        #endregion

        Vector2 guiSizeHint = new Vector2(300f, 20f);
        
        public CoinPackRecord()
        {
            info = new CoinPackRecord.Info(this);
        }

        /// <summary>
        /// Copies only coin count and sale; key, id, name and purchase id stay as they were.
        /// </summary>
        public void Load(CoinPackRecord record)
        {
            coinCount = record.coinCount;
            sale      = record.sale;
        }
        
        #region IDataSerializable implementation
        bool IDataSerializable.IsArray { get { return false; } }

        bool IDataSerializable.Save(IDataSerializer serializer)
        {
            return DataSerializableHelper.Save(serializer, SerializationName, (IDataSerializer s) => 
            {
                bool ok = true;

                // ok accumulates: a failed write turns it false while the later writes still run.
                DataSerializableHelper.WriteToSerializer(serializer, KeyName, key, ref ok);
                DataSerializableHelper.WriteToSerializer(serializer, CoinCountName, coinCount, ref ok);
                DataSerializableHelper.WriteToSerializer(serializer, SaleName, sale, ref ok);
                DataSerializableHelper.WriteToSerializer(serializer, PurchaseIdName, purchaseId, ref ok);

                return ok;
            });
        }
        #endregion

        #region IReadDataSerializable implementation
        bool IReadDataSerializable.Load(IReadDataSerializer serializer)
        {
            return DataSerializableHelper.Load(serializer, SerializationName, (IReadDataSerializer s) =>
            {
                bool ok = true;

                // When "id" is absent or reads as null, a warning is logged and "description" is
                // read as the key instead.
                string temp_key = DataSerializableHelper.ContainsKey(serializer, KeyName) ? DataSerializableHelper.ReadFromSerializer<string>(serializer, KeyName, ref ok): null;
                if (temp_key == null)
                {
                    // Error parsing coin pack 'id' key in json 
                    Debug.LogWarning("JsonStreamDataSerializer: failed to read data due to error parsing coin pack 'id' key in json");
                    temp_key = DataSerializableHelper.ReadFromSerializer<string>(serializer, PurchaseIdName, ref ok);
                }

                int temp_coinCount = DataSerializableHelper.ReadIntFromSerializer(serializer, CoinCountName, ref ok);
                // Reads go on after a failure with ok staying false, which skips the commit below.
                int temp_sale      = DataSerializableHelper.ReadIntFromSerializer(serializer, SaleName, ref ok);
                
                if (ok)
                {
                    // The fields change only when the serializer runs its success handlers; if ok
                    // is already false, nothing is registered and the record stays as it was.
                    ok = serializer.AddTrSuccessHandler(() =>
                    {
                        this.key       = temp_key;
                        // The id is recomputed from the key on each committed load, so the two
                        // stay in step.
                        this.id        = IdGenerator.ConvertKeyToId(this.key);
                        this.coinCount = temp_coinCount;
                        this.sale      = temp_sale;
                    });
               }
                
                return ok;
            });
        }
        #endregion
        
        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            // Looks up the linked purchase each time the row is drawn; when none is found, the
            // label shows "---".
            PurchaseRecord.Info recordInfo = TablesManagerBase<TablesManager>.Instance.GetRecord<PurchaseRecord.Info>(purchaseId);

            GUIContent lContent = new GUIContent();
            lContent.text = string.Format("'{0}'>{1}) name = {2}; coinCount = {3}; sale = {4}%; purchase({5}) = '{6}'", key, id, name, coinCount, sale, purchaseId, recordInfo != null ? recordInfo.Name : "---");
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(lContent).x);

            GUI.Label(viewport, lContent.text);
        }
        #endregion

        #region Nested classes
        public class Info : BaseNamedRecord<CoinPackRecord, Info>.Info
        {
            public Info(CoinPackRecord record) : base(record) { }

            public string Key { get { return record.key; } }

            public int CoinCount { get { return record.coinCount; } }

            public int Sale { get { return record.sale; } }

            public long PurchaseId { get { return record.purchaseId; } }
        }
        #endregion
    }
}

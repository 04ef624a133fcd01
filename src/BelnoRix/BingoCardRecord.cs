/*
 * Holds one bingo card as nine sport event keys plus an id, read from a flat serialized array in
 * which card n occupies elements n*9 through n*9+8. The table creates one record for each
 * nine-element slice and calls Load with the slice index. Later changes either copy another
 * record's info through Update or overwrite the keys slot by slot through UpdateSportEventKeys.
 * The Info wrapper hands readers the record's live key array, and the debug GUI prints the id and
 * every key on one label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public class BingoCardRecord : BaseRecord<BingoCardRecord, BingoCardRecord.Info>, IReadDataSerializable, IGuiDebug
    {
        #region Serialization
        const string SerializationName = "BingoCardRecord";
        const string EventName = "event";
        const string EventKeyName = "itemID";

        [SerializeField]
        protected SportEventKey[]  sportEventKeys = new SportEventKey[9];
        #endregion

        Vector2 guiSizeHint = new Vector2(300f, 20f);

        public BingoCardRecord()
        {
            info = new Info(this);
        }

        public SportEventKey[] SportEventKeys { get { return sportEventKeys; } }

        #region IReadDataSerializable implementation
        bool IReadDataSerializable.Load(IReadDataSerializer serializer)
        {
            return DataSerializableHelper.Load(serializer, SerializationName, (IReadDataSerializer s) => {
                bool ok = true;

                if (ok)
                {
                    ok = serializer.AddTrSuccessHandler(() => {

                    });
                }

                return ok;
            });
        }

        public bool Load(IReadDataSerializer serializer, int index)
        {
            // The id is the one-based slice position: index 2 gives id 3 and reads elements 18 to
            // 26.
            long lId = index + 1;
            List<SportEventKey> lSportEventKeys = new List<SportEventKey>(9);

            bool ok = true;

            for (int i = index * 9; i < 9 * (index + 1); i++)
            {
                if (!DataSerializableHelper.GoInto(serializer, i, SerializationName))
                    return false;

                Networking.SportEventKeyDTO lKeyDto = DataSerializableHelper.ReadFromSerializer<Networking.SportEventKeyDTO>(serializer, EventKeyName, ref ok);
                // GoOut is evaluated before ok, so the element is always left again even when its
                // read failed.
                ok = DataSerializableHelper.GoOut(serializer, SerializationName) && ok;

                if (ok)
                    lSportEventKeys.Add(new SportEventKey(lKeyDto));
                else
                {
                    // On a failure the partial keys are discarded; id and keys are assigned only
                    // after all nine reads succeed, so the record keeps its previous values.
                    lSportEventKeys.Clear();
                    return false;
                }
            }

            id             = lId;
            sportEventKeys = lSportEventKeys.ToArray();

            return ok;
        }
        #endregion

        #region Helper methods
        public void Update(Info infoData)
        {
            if (infoData == null)
                return;

            id             = infoData.Id;
            // Builds a new array, so this record does not share the source's array; every element
            // must be a SportEventKey, because Cast throws on any other ISportEventKey.
            sportEventKeys = infoData.SportEventKeys.Cast<SportEventKey>().ToArray();
        }

        public void UpdateSportEventKeys(IEnumerable<SportEventKey> sportEventKeys)
        {
            // Overwrites the existing slots in place. Five input keys fill slots 0 to 4 and slots
            // 5 to 8 become InvalidKey; a null input or a null element also gives InvalidKey, and
            // input beyond the array length is ignored.
            for (int i = 0; i < this.sportEventKeys.Length; i++)
            {
                if (sportEventKeys != null && i < sportEventKeys.Count() && sportEventKeys.ElementAt(i) != null)
                    this.sportEventKeys[i] = sportEventKeys.ElementAt(i);
                else
                    this.sportEventKeys[i] = SportEventKey.InvalidKey;
            }
        }
        #endregion

        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
            GUIContent lContent = new GUIContent();
            lContent.text = string.Format("{0}) sportEventKeys[{1}] = ['{2}']", id, sportEventKeys.Length, string.Join("', '", sportEventKeys.Select(e => e.ToString()).ToArray()));
            // Keeps the measured text width as the size hint so the debug row can be sized to fit
            // the label.
            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(lContent).x);

            GUI.Label(viewport, lContent.text);
        }
        #endregion

        #region Nested classes
        public class Info : BaseRecord<BingoCardRecord, Info>.Info
        {
            public Info(BingoCardRecord record) : base(record) { }

            /// <summary>
            /// Returns the record's own array through array covariance, so readers see later Update
            /// or UpdateSportEventKeys changes.
            /// </summary>
            public ISportEventKey[] SportEventKeys { get { return record.sportEventKeys; } }
        }
        #endregion
    }
}

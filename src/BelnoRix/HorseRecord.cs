/*
 * Describes one horse: age, weight, breed, trainer, icon URL and coloration, added to the
 * inherited id and name. Info exposes these fields read-only and live. Save writes every field,
 * including id and name, under "HorseRecord". Load reads them all into locals and commits them
 * only through a transaction success handler, so a partial read leaves the record unchanged. The
 * debug UpdateGui resolves the breed, trainer and coloration ids through TablesManager and widens
 * its size hint to fit the drawn text.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    [System.Serializable]
    public sealed class HorseRecord: BaseNamedRecord<HorseRecord, HorseRecord.Info>, IDataSerializable, IGuiDebug
    {
        /// <summary>
        /// Each property reads the owning record at access time, so an existing Info reflects a
        /// committed Load.
        /// </summary>
        [System.Serializable]
        public new class Info: BaseNamedRecord<HorseRecord, HorseRecord.Info>.Info
        {
            #region Constructors
            public Info( HorseRecord horse ): base( horse )
            {
            }
            #endregion

            #region Properties
            public int Age
            {
                get { return record.age; }
            }

            public int Weight
            {
                get { return record.weight; }
            }

            public int BreedId
            {
                get { return record.breedId; }
            }

            public int TrainerId
            {
                get { return record.trainerId; }
            }

            public string IconUrl
            {
                get { return record.iconUrl; }
            }

            public int ColorationId
            {
                get { return record.colorationId; }
            }
            #endregion
        }

        #region Fields
        // json serialization names
        private const string SerializationName = "HorseRecord";
        /// <summary>
        /// Keys match the field names. id and name are the inherited fields, which are written and
        /// read here directly instead of through a base Save or Load.
        /// </summary>
        private const string IdName = "id";
        private const string NameName = "name";
        private const string AgeName = "age";
        private const string WeightName = "weight";
        private const string BreedIdName = "breedId";
        private const string TrainerIdName = "trainerId";
        private const string IconName = "iconUrl";
        private const string ColorationIdName = "colorationId";

        [SerializeField]
        private int age;
        [SerializeField]
        private int weight;
        /// <summary>
        /// -1 marks an unset breed, trainer or coloration id; the debug line prints "---" when a
        /// lookup finds nothing.
        /// </summary>
        [SerializeField]
        private int breedId = -1;
        [SerializeField]
        private int trainerId = -1;
        [SerializeField]
        private string iconUrl;
        [SerializeField]
        private int colorationId = -1;

        /// <summary>
        /// Starts at 300 by 20. UpdateGui replaces only the width after each draw, so the height
        /// stays 20.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2( 300, 20 );
        #endregion

        #region Constructors
        public HorseRecord()
        {
            info = new HorseRecord.Info( this );
        }
        #endregion

        #region Methods
        #region IDataSerializable implemetation
        bool IDataSerializable.IsArray
        {
            get { return false; }
        }

        bool IDataSerializable.Save( IDataSerializer serializer )
        {
            return DataSerializableHelper.Save( serializer, SerializationName, ( s ) =>
            {
                bool success = true;

                // success starts true and each write receives it by ref; its final value is
                // returned.
                DataSerializableHelper.WriteToSerializer( serializer, IdName, id, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, NameName, name, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, AgeName, age, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, WeightName, weight, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, BreedIdName, breedId, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, TrainerIdName, trainerId, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, IconName, iconUrl, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, ColorationIdName, colorationId, ref success );
                return success;
            } );
        }

        // auxiliary temporary fields; used to be commited on success of transaction
        bool IReadDataSerializable.Load( IReadDataSerializer serializer )
        {
            return DataSerializableHelper.Load( serializer, SerializationName, ( s ) =>
            {
                bool loadSubsequently = true;
                // Every field is read with the same false flag, unlike some of the competitor
                // record's reads. The values stay in locals until the handler below runs.
                int temp_id = DataSerializableHelper.ReadIntFromSerializer( serializer, IdName, ref loadSubsequently, false );
                string temp_name = DataSerializableHelper.ReadFromSerializer<string>( serializer, NameName, ref loadSubsequently, false );
                int temp_age = DataSerializableHelper.ReadIntFromSerializer( serializer, AgeName, ref loadSubsequently, false );
                int temp_weight = DataSerializableHelper.ReadIntFromSerializer( serializer, WeightName, ref loadSubsequently, false );
                int temp_breedId = DataSerializableHelper.ReadIntFromSerializer( serializer, BreedIdName, ref loadSubsequently, false );
                int temp_trainerId = DataSerializableHelper.ReadIntFromSerializer( serializer, TrainerIdName, ref loadSubsequently, false );
                string temp_iconUrl = DataSerializableHelper.ReadFromSerializer<string>( serializer, IconName, ref loadSubsequently, false );
                int temp_colorationId = DataSerializableHelper.ReadIntFromSerializer( serializer, ColorationIdName, ref loadSubsequently, false );
                
                if( loadSubsequently )
                    loadSubsequently = serializer.AddTrSuccessHandler( () => // only success possible, lambda
                    {
                        // Commits all eight values together, and only when the transaction
                        // succeeds. On any failure the record keeps its previous id, name and
                        // details.
                        id = temp_id;
                        name = temp_name;
                        age = temp_age;
                        weight = temp_weight;
                        breedId = temp_breedId;
                        trainerId = temp_trainerId;
                        iconUrl = temp_iconUrl;
                        colorationId = temp_colorationId;
                    } );
                
                return loadSubsequently;
            } );
        }
        #endregion

        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }

        void IGuiDebug.UpdateGui( Rect viewport )
        {
            // Breed is looked up without naming a table, trainer in TrainerTable and coloration in
            // HorseColorationTable; each null result prints "---".
            BreedRecord.Info breed = TablesManager.Instance.GetRecord<BreedRecord.Info>( breedId ); // searches in all tables
            PersonRecord.Info trainer = TablesManager.Instance.GetRecord<TrainerTable, PersonRecord.Info>( trainerId );
            CompetitorColorationRecord.Info horseColoration = TablesManager.Instance.GetRecord<HorseColorationTable, CompetitorColorationRecord.Info>( colorationId );
            
            GUIContent content = new GUIContent();
            content.text = string.Format( "{0}) name = '{1}'; age = {2}; weight = {3}; coloration({4}) = '{5}'; ", 
                                          id, name, age, weight, 
                                          colorationId, ( horseColoration != null ) ? horseColoration.Name : "---" );
            content.text += string.Format( "breed({0}) = '{1}'; trainer({2}) = '{3}'; iconUrl = '{4}'",
                                           breedId, ( breed != null ) ? breed.Name : "---",
                                           trainerId, ( trainer != null ) ? trainer.Name : "---",
                                           iconUrl );
            
            // Measures the label and rounds the width up, so 412.3 becomes 413. GuiSizeHint then
            // reports the width of the last drawn text.
            guiSizeHint.x = Mathf.CeilToInt( GUI.skin.label.CalcSize( content ).x );
            GUI.Label( viewport, content.text );
        }
        #endregion
        #endregion
    }
}

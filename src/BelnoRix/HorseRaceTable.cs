/*
 * Race table for horse racing: it reuses RaceTable and only sets the debug GUI title "Horse Races"
 * and the sport type HorseRacing.
 */
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class HorseRaceTable: RaceTable<HorseRaceRecord, HorseRaceRecord.Info>
    {
        #region Constructors
        public HorseRaceTable()
        {
        }
        #endregion

        #region Properties
        protected override string GuiTableName
        {
            get { return "Horse Races"; }
        }

        /// <summary>
        /// Reports HorseRacing as this table's sport type.
        /// </summary>
        protected override SportEventType SportEventType
        {
            get { return BelnoRix.SportEventType.HorseRacing; }
        }
        #endregion
    }
}

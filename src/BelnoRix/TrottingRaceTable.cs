/*
 * Race table specialised for trotting records, reporting its event type as Trotting.
 */
namespace BelnoRix
{
	public sealed class TrottingRaceTable : RaceTable<TrottingRaceRecord, TrottingRaceRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Trotting Races"; }
		}

		protected override SportEventType SportEventType
		{
			get { return SportEventType.Trotting; }
		}
	}
}

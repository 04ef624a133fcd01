/*
 * Trainers table storing TrainerRecord rows behind PersonRecord.Info, titled "Trainers" in the
 * debug GUI.
 */
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class TrainerTable : SerializableScriptableObjectTable<TrainerRecord, PersonRecord.Info>
	{
		public TrainerTable() : base() {}

		protected override string GuiTableName
		{
			get
			{
				return "Trainers";
			}
		}
	}
}

/*
 * Racecourse table that loads records one at a time from a serializer. Each record is merged into
 * the row with the same Id or added as a new row, and a change is signalled after the transaction
 * commits.
 */
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class RacecourseTable : 
			SerializableScriptableObjectTable<RacecourseRecord, RacecourseRecord.Info>,
			ITableDataSerializable
	{
		protected override string GuiTableName
		{
			get
			{
				return "Racecourses";
			}
		}

		#region [ITableDataSerializable]

		bool ITableDataSerializable.LoadRecord(IReadDataSerializer serializer)
		{
			var temp_record = new RacecourseRecord();
			// If the record cannot be parsed, no handlers are registered and the call fails.
			if (!temp_record.Load(serializer))
			{
				return false;
			}

			// Merging waits for transaction success. An existing row keeps its object and has its
			// fields overwritten; the load time and frame count are then stamped.
			var tr_result = serializer.AddTrSuccessHandler(() =>
			{
				var existRecord = GetRecord(temp_record.Id);
				if (existRecord != null)
				{
					existRecord.Load(temp_record);
				}
				else
				{
					Add(temp_record.Id, temp_record);
				}

				lastLoadTime = Time.realtimeSinceStartup;
				lastLoadFrameCount = Time.frameCount;
			});
			// EmitChanged is registered only if the success handler was, and it fires on commit.
			tr_result = tr_result && serializer.AddTrCommitedHandler(EmitChanged);

			return tr_result;
		}

		#endregion
	}
}

/*
 * Racecourse context table that, in debug mode, warns about records sharing an Id before handing
 * the whole set to UpdateAllRecords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;
using UnityLibrary.Additions;

namespace BelnoRix
{
	public sealed class RacecourseContextTable : SerializableScriptableObjectTable<RacecourseContextRecord, RacecourseContextRecord.Info>
	{
		public RacecourseContextTable() : base() {}

		protected override string GuiTableName
		{
			get
			{
				return "Racecourse Contexts";
			}
		}

		protected override void UpdateRecords(IEnumerable<RacecourseContextRecord> records)
		{
			if (DebugManager.IsDebugMode)
			{
				if (records != null)
				{
					// Every record after the first in each Id group counts as a duplicate; for
					// example, Ids 3, 3, 3, 7 yield two entries, which are logged with their keys.
					var tmp_duplicates = records.GroupBy(r => r.Id)
								  .SelectMany(grp => grp.Skip(1));
					if (tmp_duplicates.Any())
					{
						Debug.LogWarningFormat("{0} can't to add {1} records with following duplicated IDs: {2}",
														 this.GetType().Name,
														 tmp_duplicates.Count(),
														 string.Join(", ", tmp_duplicates.Select(r => $"'{r.InfoData.Key}'").ToArray()));
					}
				}
			}

			// This runs in every mode and receives the records unfiltered, because the check above
			// only logs.
			UpdateAllRecords(records);
		}
	}
}

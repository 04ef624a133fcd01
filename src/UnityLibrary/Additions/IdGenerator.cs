using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// Numeric ids for text keys: a key written as a whole number is that number ("-1" stays the
	/// "no record" id); any other key maps to a stable 64-bit FNV-1a hash (never negative).
	/// </summary>
	public static class IdGenerator
	{
		public static long ConvertKeyToId(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return -1;
			}
			long id;
			if (long.TryParse(key, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out id))
			{
				return id;
			}
			ulong hash = 14695981039346656037UL;
			foreach (var c in key)
			{
				hash = (hash ^ c) * 1099511628211UL;
			}
			return (long)(hash & long.MaxValue);
		}

		public static int ConvertKeyToIntId(string key)
		{
			var id = ConvertKeyToId(key);
			return id >= int.MinValue && id <= int.MaxValue ? (int)id : (int)((id ^ (id >> 32)) & int.MaxValue);
		}

		/// <summary>
		/// One more than the largest id in use (0 for none).
		/// </summary>
		public static long GetUniqueId<TRecord>(Dictionary<long, TRecord> records)
		{
			return records == null || records.Count == 0 ? 0 : Math.Max(0, records.Keys.Max() + 1);
		}
	}
}

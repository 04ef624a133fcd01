/*
 * Trainer record: a PersonRecord that differs only in using "TrainerRecord" as its serialization
 * block name.
 */
using UnityEngine;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	public sealed class TrainerRecord : PersonRecord
	{
		#region [Public methods]

		public TrainerRecord() : base() {}

		#endregion

		#region [Private methods]
		#endregion

		#region [Serializations]

		protected override string SerializationName
		{
			get
			{
				return "TrainerRecord";
			}
		}

		#endregion
	
		#region [Nested types]

		#endregion

	}
}

/*
 * Named record that keeps NamedRecord's data and only reports its id as editable.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class RaceTypeRecord : NamedRecord
	{
		protected override bool IsIdEditable
		{
			get { return true; }
		}
	}
}

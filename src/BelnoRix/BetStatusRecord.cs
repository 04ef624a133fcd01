/*
 * Serializable named record that differs from NamedRecord only by reporting its id as editable.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class BetStatusRecord : NamedRecord
	{
		protected override bool IsIdEditable
		{
			get{ return true; }
		}
	}
}

/*
 * Serializable named record whose only change is an IsIdEditable override returning true.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class BetTypeRecord : NamedRecord
	{
		protected override bool IsIdEditable
		{
			get { return true; }
		}
	}
}

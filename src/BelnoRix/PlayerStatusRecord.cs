/*
 * Named record that reports its id as editable through IsIdEditable and adds nothing else.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class PlayerStatusRecord : NamedRecord
	{
		protected override bool IsIdEditable
		{
			get { return true; }
		}
	}
}

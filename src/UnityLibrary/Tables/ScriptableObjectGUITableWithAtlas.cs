/*
 * Adds an atlas reference to the GUI table, set through Unity serialization; nothing in this class
 * reads it.
 */
using System;
using BelnoRix;
using UnityEngine;
using UnityLibrary.Debuging;
namespace UnityLibrary.Tables
{
	[Serializable]
	public abstract class ScriptableObjectGUITableWithAtlas<TRecord, TInfo> : ScriptableObjectGUITable<TRecord, TInfo>
		where TRecord : IRecord<TInfo>
	{
		[SerializeField] private ResourcedAtlas atlas;
	}
}

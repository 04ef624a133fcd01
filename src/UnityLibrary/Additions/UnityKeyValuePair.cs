using System;
using UnityEngine;

namespace UnityLibrary.Additions
{
	/// <summary>
	/// A key and value pair the inspector can edit (unlike KeyValuePair); the base of the
	/// *Mapping lists.
	/// </summary>
	[Serializable]
	public class UnityKeyValuePair<K, V>
	{
		[SerializeField]
		private K key;
		[SerializeField]
		private V value;

		public UnityKeyValuePair()
		{
		}

		public UnityKeyValuePair(K key, V value)
		{
			this.key = key;
			this.value = value;
		}

		public K Key
		{
			get { return key; }
			set { key = value; }
		}

		public V Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}

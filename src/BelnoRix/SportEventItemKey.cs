/*
 * Extends the event key with an item id so that one key names a single item within a sport event.
 * Equality and the cached hash both include the item id. Each setter clears the cached hash
 * string, so GetHashCode and ToString rebuild it on next use. A key counts as valid only when the
 * base fields are valid and the item id is not -1.
 */
using UnityEngine;

namespace BelnoRix
{
	[System.Serializable]
	public class SportEventItemKey : SportEventKey, ISportEventItemKey
	{
		/// <summary>
		/// Shared sentinel built by the parameterless constructor, which chains to base fields
		/// Undefined, -1, -1 and sets item id -1, so IsValid is false.
		/// </summary>
		public static SportEventItemKey InvalidKey = new SportEventItemKey();

		[SerializeField]
		private long itemId;

		public SportEventItemKey(ISportEventItemKey eventItemKey)
		{
			Update(eventItemKey);
			if (eventItemKey != null)
			{
				UpdateItemId(eventItemKey.ItemId);
			}
		}

		public SportEventItemKey(ISportEventKey eventKey, long itemId)
		{
			Update(eventKey);
			UpdateItemId(itemId);
		}

		public SportEventItemKey(SportEventType eventType, long eventId, short providerId, long itemId)
		{
			Update(eventType, eventId, providerId, itemId);
		}

		public SportEventItemKey()
		{
			itemId = -1;
		}

		public long ItemId
		{
			get { return itemId; }
		}

		public override bool IsValid
		{
			get { return base.IsValid && ItemId != -1; }
		}

		public ISportEventItemKey UpdateEventKey(ISportEventKey eventItemKey)
		{
			if (eventItemKey != null)
			{
				Update(eventItemKey.EventType, eventItemKey.EventId, eventItemKey.ProviderId);
			}

			return this;
		}

		public ISportEventItemKey UpdateItemId(long itemId)
		{
			this.itemId = itemId;
			hash = null;

			return this;
		}

		public ISportEventKey EventKey
		{
			get { return this; }
		}

		private ISportEventItemKey Update(SportEventType eventType, long eventId, short providerId, long itemId)
		{
			Update(eventType, eventId, providerId);
			UpdateItemId(itemId);

			return this;
		}

		public override bool Equals(object value)
		{
			SportEventItemKey key = value as SportEventItemKey;
			return AreEqual(this, key);
		}

		public bool Equals(ISportEventItemKey value)
		{
			return AreEqual(this, value);
		}

		public static long GetCompositeId(ISportEventItemKey eventKey)
		{
			if (eventKey == null)
			{
				return -1;
			}
			return eventKey.GetHashCode();
		}

		public static bool AreEqual(SportEventItemKey key1, ISportEventItemKey key2)
		{
			// A null key2 makes the base check false, so ItemId is read only when both keys are
			// present.
			return SportEventKey.AreEqual(key1, (SportEventKey)key2) && key1.ItemId == key2.ItemId;
		}

		public static bool operator ==(SportEventItemKey left, ISportEventItemKey right)
		{
			if (ReferenceEquals(left, null))
			{
				return ReferenceEquals(right, null);
			}
			return left.Equals(right);
		}

		public static bool operator !=(SportEventItemKey left, ISportEventItemKey right)
		{
			if (ReferenceEquals(left, null))
			{
				return !ReferenceEquals(right, null);
			}
			return !left.Equals(right);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		protected override void UpdateHash()
		{
			// Example: an event type with value 2, event 15, provider 3 and item 7 give the string
			// {2,15,3,7}; the doubled braces in the format emit literal braces.
			hash = string.Format("{{{0},{1},{2},{3}}}", (int)EventType, EventId, ProviderId, ItemId);
			hashCode = (int)UnityLibrary.Additions.IdGenerator.ConvertKeyToId(hash);
		}
	}
}

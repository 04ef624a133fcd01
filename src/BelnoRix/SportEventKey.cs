/*
 * Identifies a sport event by type, event id and provider id and acts as a value key: equality
 * compares those three fields, and the hash code is derived from a formatted string of them. The
 * string and its numeric hash are cached in hash and hashCode. Every Update overload writes the
 * fields and sets hash to null, and GetHashCode and ToString rebuild both on demand through the
 * virtual UpdateHash, which subclasses extend.
 */
using UnityEngine;
using UnityLibrary.Additions;

namespace BelnoRix
{
	[System.Serializable]
	public class SportEventKey : ISportEventKey
	{
		public static SportEventKey InvalidKey = new SportEventKey();

		[SerializeField]
		private SportEventType eventType;

		[SerializeField]
		private long eventId;

		[SerializeField]
		private short providerId;

		/// <summary>
		/// Cached numeric hash; meaningful only while hash is non-null.
		/// </summary>
		protected int hashCode;

		/// <summary>
		/// Null means the cache is stale; only UpdateHash and its overrides fill it.
		/// </summary>
		protected string hash;

		public SportEventKey(SportEventType eventType, long eventId, short providerId)
		{
			Update(eventType, eventId, providerId);
		}

		public SportEventKey(BelnoRix.Networking.SportEventKeyDTO data)
		{
			Update(data);
		}

		public SportEventKey(ISportEventKey eventKey)
		{
			Update(eventKey);
		}

		public SportEventKey()
			: this(SportEventType.Undefined, -1, -1)
		{
		}

		public SportEventType EventType
		{
			get { return eventType; }
		}

		public long EventId
		{
			get { return eventId; }
		}

		public short ProviderId
		{
			get { return providerId; }
		}

		public long CompositeIdHash
		{
			get { return GetCompositeId(this); }
		}

		public virtual bool IsValid
		{
			get { return EventType != SportEventType.Undefined && eventId != -1 && providerId != -1; }
		}

		private ISportEventKey Update(BelnoRix.Networking.SportEventKeyDTO data)
		{
			if (data != null)
			{
				// Enum values the type doesn't define collapse to Undefined, which makes the key
				// invalid; the DTO's itemID field becomes the event id.
				SportEventType type = System.Enum.IsDefined(typeof(SportEventType), (int)data.eventType) ? (SportEventType)data.eventType : SportEventType.Undefined;
				Update(type, data.itemID, data.provider);
			}

			return this;
		}

		protected ISportEventKey Update(ISportEventKey eventKey)
		{
			if (eventKey != null)
			{
				Update(eventKey.EventType, eventKey.EventId, eventKey.ProviderId);
			}
			return this;
		}

		protected ISportEventKey Update(SportEventType eventType, long eventId, short providerId)
		{
			this.eventType = eventType;
			this.eventId = eventId;
			this.providerId = providerId;
			hash = null;

			return this;
		}

		public override bool Equals(object value)
		{
			SportEventKey key = value as SportEventKey;
			return AreEqual(this, key);
		}

		public bool Equals(ISportEventKey value)
		{
			return AreEqual(this, value);
		}

		public static long GetCompositeId(SportEventKey eventKey)
		{
			if (eventKey == null)
			{
				return -1;
			}
			// Widens the cached int hash to long; a null key yields -1.
			return eventKey.GetHashCode();
		}

		public static bool AreEqual(SportEventKey key1, ISportEventKey key2)
		{
			// Both sides must be non-null, so two null keys are not equal here, which is why the
			// operators handle null separately.
			return !ReferenceEquals(key1, null)
				&& !ReferenceEquals(key2, null)
				&& key1.EventType == key2.EventType
				&& key1.EventId == key2.EventId
				&& key1.ProviderId == key2.ProviderId;
		}

		public static bool operator ==(SportEventKey left, ISportEventKey right)
		{
			if (ReferenceEquals(left, null))
			{
				return ReferenceEquals(right, null);
			}
			return left.Equals(right);
		}

		public static bool operator !=(SportEventKey left, ISportEventKey right)
		{
			if (ReferenceEquals(left, null))
			{
				return !ReferenceEquals(right, null);
			}
			return !left.Equals(right);
		}

		public override int GetHashCode()
		{
			if (hash == null)
			{
				UpdateHash();
			}
			return hashCode;
		}

		public override string ToString()
		{
			if (hash == null)
			{
				UpdateHash();
			}
			return hash;
		}

		protected virtual void UpdateHash()
		{
			hash = string.Format("{{{0},{1},{2}}}", (int)EventType, EventId, ProviderId);
			hashCode = (int)IdGenerator.ConvertKeyToId(hash);
		}
	}
}

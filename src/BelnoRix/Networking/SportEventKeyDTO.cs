/*
 * Serializable event key made of provider, event type and item ID. It compares equal to any
 * ISportEventKey with the same three values. It also builds a cached text form, which is the
 * source of its hash code.
 */
using UnityLibrary.Additions;

namespace BelnoRix.Networking
{
	public class SportEventKeyDTO
	{
		protected int hashCode;
		protected string hash;

		private ISportEventKey eventKey;
		public short provider { get; set; }
		public short eventType { get; set; }
		public long itemID { get; set; }

		public SportEventKeyDTO()
		{
		}

		public SportEventKeyDTO(ISportEventKey eventKey)
		{
			// A null key leaves all three fields at zero and EventKey null.
			if (eventKey == null)
				return;

			this.provider = eventKey.ProviderId;
			this.eventType = (short)eventKey.EventType;
			this.itemID = eventKey.EventId;
			this.eventKey = eventKey;
		}

		public ISportEventKey EventKey { get { return eventKey; } }

		public override bool Equals(object value)
		{
			// Only objects that implement ISportEventKey can match; anything else, including null,
			// gives false.
			var key = value as ISportEventKey;
			return AreEqual(this, key);
		}

		public bool Equals(ISportEventKey value)
		{
			return AreEqual(this, value);
		}

		public static bool AreEqual(SportEventKeyDTO key1, ISportEventKey key2)
		{
			return !object.ReferenceEquals(key1, null) && !object.ReferenceEquals(key2, null) 
				&& key1.eventType == (short)key2.EventType 
				&& key1.itemID == key2.EventId 
				&& key1.provider == key2.ProviderId;
		}

		public static bool operator==(SportEventKeyDTO left, ISportEventKey right)
		{
			// Two nulls compare equal; a null left side never equals a non-null right side.
			if (object.ReferenceEquals(left, null))
				return object.ReferenceEquals(right, null);
			return left.Equals(right);
		}

		public static bool operator !=(SportEventKeyDTO left, ISportEventKey right)
		{
			if (object.ReferenceEquals(left, null))
				return !object.ReferenceEquals(right, null);
			return !left.Equals(right);
		}

		public override int GetHashCode()
		{
			// The text and the hash are built once, so changing provider, eventType or itemID
			// afterwards leaves them stale.
			if (hash == null)
				UpdateHash();
			return hashCode;
		}

		public override string ToString()
		{
			if (hash == null)
				UpdateHash();
			return hash;
		}

		protected virtual void UpdateHash()
		{
			// Example: eventType 2, itemID 15 and provider 3 give "{2,15,3}".
			hash = string.Format("{{{0},{1},{2}}}", ((int)eventType), itemID, provider);
			hashCode = (int)IdGenerator.ConvertKeyToId(hash);
		}

	}
}

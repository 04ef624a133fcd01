// Stand-in for Boomlagoon JSON's JSONArray (a working parser over Newtonsoft.Json).
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public class JSONArray : IEnumerable<JSONValue>
	{
		private readonly List<JSONValue> values = new List<JSONValue>();

		public int Length
		{
			get { return values.Count; }
		}

		public JSONValue this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; }
		}

		public void Add(JSONValue value)
		{
			values.Add(value);
		}

		internal static JSONArray From(JArray array)
		{
			var result = new JSONArray();
			foreach (var token in array)
			{
				result.Add(JSONValue.From(token));
			}
			return result;
		}

		internal JArray ToToken()
		{
			var array = new JArray();
			foreach (var value in values)
			{
				array.Add(value != null ? value.ToToken() : JValue.CreateNull());
			}
			return array;
		}

		public IEnumerator<JSONValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return ToToken().ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}

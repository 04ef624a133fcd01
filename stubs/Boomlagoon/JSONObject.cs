// Stand-in for Boomlagoon JSON's JSONObject (a working parser over Newtonsoft.Json).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

		/// <summary>
		/// Parses a JSON object text; anything else (empty, malformed, not an object) gives null.
		/// </summary>
		public static JSONObject Parse(string jsonString)
		{
			if (string.IsNullOrEmpty(jsonString))
			{
				return null;
			}
			try
			{
				JToken token;
				using (var reader = new JsonTextReader(new StringReader(jsonString)) { DateParseHandling = DateParseHandling.None })
				{
					token = JToken.ReadFrom(reader);
				}
				return token.Type == JTokenType.Object ? From((JObject)token) : null;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		internal static JSONObject From(JObject obj)
		{
			var result = new JSONObject();
			foreach (var property in obj.Properties())
			{
				result.values[property.Name] = JSONValue.From(property.Value);
			}
			return result;
		}

		internal JObject ToToken()
		{
			var obj = new JObject();
			foreach (var pair in values)
			{
				obj[pair.Key] = pair.Value != null ? pair.Value.ToToken() : JValue.CreateNull();
			}
			return obj;
		}

		public bool ContainsKey(string key)
		{
			return key != null && values.ContainsKey(key);
		}

		public JSONValue GetValue(string key)
		{
			JSONValue value;
			return key != null && values.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// A missing key gives an empty string; a value that is not a string gives null.
		/// </summary>
		public string GetString(string key)
		{
			var value = GetValue(key);
			return value != null ? value.Str : string.Empty;
		}

		public JSONObject GetObject(string key)
		{
			var value = GetValue(key);
			return value != null ? value.Obj : null;
		}

		public JSONArray GetArray(string key)
		{
			var value = GetValue(key);
			return value != null ? value.Array : null;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return ToToken().ToString(Formatting.None);
		}
	}
}

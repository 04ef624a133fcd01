// Stand-in for Boomlagoon JSON's JSONValue and JSONValueType (a working parser over Newtonsoft.Json).
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
	public enum JSONValueType
	{
		String,
		Number,
		Object,
		Array,
		Boolean,
		Null
	}

	public class JSONValue
	{
		public JSONValue(JSONValueType type)
		{
			Type = type;
		}

		public JSONValue(string str) : this(JSONValueType.String) { Str = str; }
		public JSONValue(double number) : this(JSONValueType.Number) { Number = number; }
		public JSONValue(JSONObject obj) : this(JSONValueType.Object) { Obj = obj; }
		public JSONValue(JSONArray array) : this(JSONValueType.Array) { Array = array; }
		public JSONValue(bool boolean) : this(JSONValueType.Boolean) { Boolean = boolean; }

		public JSONValueType Type { get; private set; }
		public string Str { get; set; }
		public double Number { get; set; }
		public JSONObject Obj { get; set; }
		public JSONArray Array { get; set; }
		public bool Boolean { get; set; }

		internal static JSONValue From(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object: return new JSONValue(JSONObject.From((JObject)token));
				case JTokenType.Array: return new JSONValue(JSONArray.From((JArray)token));
				case JTokenType.Integer:
				case JTokenType.Float: return new JSONValue(token.Value<double>());
				case JTokenType.Boolean: return new JSONValue(token.Value<bool>());
				case JTokenType.Null:
				case JTokenType.Undefined: return new JSONValue(JSONValueType.Null);
				default: return new JSONValue(token.ToString());
			}
		}

		internal JToken ToToken()
		{
			switch (Type)
			{
				case JSONValueType.String: return new JValue(Str);
				case JSONValueType.Number: return Math.Floor(Number) == Number && Math.Abs(Number) < 9e15 ? new JValue((long)Number) : new JValue(Number);
				case JSONValueType.Object: return Obj != null ? Obj.ToToken() : JValue.CreateNull();
				case JSONValueType.Array: return Array != null ? Array.ToToken() : JValue.CreateNull();
				case JSONValueType.Boolean: return new JValue(Boolean);
				default: return JValue.CreateNull();
			}
		}

		/// <summary>
		/// JSON text of the value: strings come quoted, numbers in invariant form (e.g. 720).
		/// </summary>
		public override string ToString()
		{
			switch (Type)
			{
				case JSONValueType.Number: return Number.ToString(CultureInfo.InvariantCulture);
				case JSONValueType.Boolean: return Boolean ? "true" : "false";
				case JSONValueType.Null: return "null";
				default: return ToToken().ToString(Newtonsoft.Json.Formatting.None);
			}
		}
	}
}

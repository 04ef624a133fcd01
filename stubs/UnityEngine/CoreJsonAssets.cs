// Stand-in for UnityEngine's asset deserialization (engine internals, headless): fills an object's Unity-serialized
// fields from JSON. A UnityEngine.Object field may be a string (a Resources path, loaded) or an inline object
// (an optional "$type" names a subclass).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal static class JsonAssets
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			Converters = { new ObjectConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore
		};

		internal static void Populate(string json, object target)
		{
			JsonConvert.PopulateObject(json, target, settings);
		}

		sealed class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var list = new List<MemberInfo>();
				for (var t = objectType; t != null && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Serialization.IsSerialized(f) && list.All(m => m.Name != f.Name))
							list.Add(f);
				return list;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		sealed class ObjectConverter : JsonConverter
		{
			public override bool CanWrite { get { return false; } }

			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				var token = JToken.Load(reader);
				if (token.Type == JTokenType.String)
					return Resources.Load((string)token, objectType);
				if (!(token is JObject obj))
					return null;
				var type = obj["$type"] != null ? Lifecycle.FindType((string)obj["$type"]) ?? objectType : objectType;
				if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
					return null;
				var value = (Object)Activator.CreateInstance(type, true);
				serializer.Populate(obj.CreateReader(), value);
				(value as ScriptableObject)?.Loaded();
				return value;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}
	}
}

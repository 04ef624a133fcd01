using System;
using System.Reflection;
using Boomlagoon.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// JSON text to and from objects (public fields and properties, by name). Failures are
    /// logged and reported as false or default(T), not thrown.
    /// </summary>
    public static class JsonSerializer
    {
        // Date-like strings stay strings unless the target member is a date.
        // As the game's JSON writer (JsonFx), read-only properties are not written.
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, ContractResolver = new WritableMembers() };

        private class WritableMembers : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info && !info.CanWrite)
                {
                    property.ShouldSerialize = o => false;
                }
                return property;
            }
        }

        public static bool Serialize(object obj, out string json)
        {
            try
            {
                json = JsonConvert.SerializeObject(obj, settings);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarningFormat("JsonSerializer failed to serialize {0} due to error: '{1}'", obj != null ? obj.GetType().Name : "null", ex.Message);
                json = null;
                return false;
            }
        }

        public static T Deserialize<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch (Exception ex)
            {
                Debug.LogWarningFormat("JsonSerializer failed to deserialize {0} from '{1}' due to error: '{2}'", typeof(T).Name, UnityLibrary.Additions.EventSender.NormalizeMessage(json), ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// The properties of a JSON object text; null when the text is no JSON object.
        /// </summary>
        public static JSONObject GetProperties(string json)
        {
            return JSONObject.Parse(json);
        }
    }
}

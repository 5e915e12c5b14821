// Stand-in for the Unity engine (not the engine itself): JsonUtility with the engine's field rules
// (public and [SerializeField] fields, [Serializable] nested types, no dictionaries, object or
// nullable fields, no properties), handing the JSON itself on to Newtonsoft.Json. See the README.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        class EngineRules : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Fields of UnityEngine.Object types are left out of the JSON entirely here. Unity
                // instead writes such references as instance IDs.
                return Serialization.SerializedFields(objectType)
                    .Where(f => Serialization.Serializable(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineRules(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Error = (sender, args) => args.ErrorContext.Handled = args.ErrorContext.Member != null,
        };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        /// <summary>
        /// Types derived from UnityEngine.Object pass this check and are created here. Unity throws
        /// for them, and FromJsonOverwrite must be used instead.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsAbstract)
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }
    }
}

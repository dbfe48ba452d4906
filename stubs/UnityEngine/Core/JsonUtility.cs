// Stands in for Unity's UnityEngine.JsonUtility, handed on to Newtonsoft.Json with Unity's rules: public and [SerializeField]
// instance fields of serializable types, by field name; no properties, no dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                (objectType.Assembly == typeof(Object).Assembly ? objectType.GetFields(BindingFlags.Instance | BindingFlags.Public) : Serialized.Fields(objectType))
                .Where(f => Supported(f.FieldType)).GroupBy(f => f.DeclaringType).Reverse().SelectMany(g => g).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                return p;
            }

            /// <summary>
            /// Arrays and lists are accepted whenever their elements are, so jagged arrays, nested
            /// lists and multidimensional arrays get written, where Unity's serializer leaves them
            /// out.
            /// </summary>
            static bool Supported(Type t) =>
                t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType && t.Assembly == typeof(Object).Assembly ||
                (t.IsArray ? Supported(t.GetElementType()) :
                t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Supported(t.GetGenericArguments()[0]) :
                t.IsSerializable && !typeof(Object).IsAssignableFrom(t));
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// An array or list passed in directly is written as a JSON array here, where Unity writes
        /// only "{}" for a top-level array.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }
}

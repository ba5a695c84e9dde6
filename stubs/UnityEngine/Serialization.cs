// Stand-in for the Unity engine (UnityEngine): JsonUtility by Unity's rules, handed on to Newtonsoft.Json,
// what Unity's serializer gives a new component, and PlayerPrefs kept in a file that the host names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Which fields Unity's serializer takes: public or [SerializeField], not static, readonly or [NonSerialized],
    /// of a type it can hold (no dictionaries, delegates or references to engine objects in JSON).</summary>
    static class Serializer
    {
        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static bool IsJsonType(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsArray) return false;
            if (t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        /// <summary>Null arrays, lists, strings, UnityEvents and [Serializable] class fields become empty ones.</summary>
        internal static void FillDefaults(Component c)
        {
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(c) != null) continue;
                    var type = f.FieldType;
                    if (type == typeof(string)) f.SetValue(c, "");
                    else if (type.IsArray) f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
                    else if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) continue;
                    else if (typeof(Events.UnityEventBase).IsAssignableFrom(type) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                             || type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(type));
                }
            }
        }
    }

    public static class JsonUtility
    {
        class UnityRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var types = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType) types.Insert(0, t);
                return types.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => Serializer.IsSerialized(f) && (Serializer.IsJsonType(f.FieldType) || f.FieldType.IsValueType && !f.FieldType.IsGenericType))
                    .Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    /// <summary>Kept in the file named by FilePath (set by the host; none keeps them in memory), written on each change.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        public static string FilePath
        {
            get { return path; }
            set
            {
                path = value;
                values = path != null && File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                    : new Dictionary<string, object>();
            }
        }

        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;
        /// <summary>
        /// A value stored as a string is converted, and throws when it is not a number; Unity's
        /// PlayerPrefs keeps types apart and gives the default instead.
        /// </summary>
        public static float GetFloat(string key, float defaultValue = 0) => values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        public static void Save()
        {
            if (path != null) File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        static void Set(string key, object value)
        {
            values[key] = value;
            // Writes the file on every change; Unity keeps changes in memory until Save is called
            // or the application quits.
            Save();
        }
    }
}

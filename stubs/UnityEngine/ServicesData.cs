// Stand-in for the Unity engine's PlayerPrefs and JsonUtility, not Unity's code. PlayerPrefs live in
// prefs.json in Application.persistentDataPath, written on every change so a new start finds them.
// JsonUtility hands on to Newtonsoft.Json with the engine's rules (fields only, see UnityFieldsResolver).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>One value per key, of one of the three kinds.</summary>
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFile;
        static DateTime loadedStamp;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static DateTime Stamp(string file) { return File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue; }

        /// <summary>Loaded lazily; read again when the data folder or the file changed.</summary>
        static Store Current
        {
            get
            {
                string file = FilePath;
                if (store == null || file != loadedFile || Stamp(file) != loadedStamp)
                {
                    store = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : new Store();
                    loadedFile = file;
                    loadedStamp = Stamp(file);
                }
                return store;
            }
        }

        static void Set<T>(Func<Store, Dictionary<string, T>> kind, string key, T value)
        {
            var s = Current;
            s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key);
            kind(s)[key] = value;
            // Unity keeps PlayerPrefs changes in memory until Save is called or the application
            // quits; this stub writes the file on every Set, so no change is lost if the process
            // stops.
            Save();
        }

        static T Get<T>(Dictionary<string, T> kind, string key, T defaultValue)
        {
            T value;
            return kind.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(s => s.ints, key, value); }
        public static void SetFloat(string key, float value) { Set(s => s.floats, key, value); }
        public static void SetString(string key, string value) { Set(s => s.strings, key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(Current.ints, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(Current.floats, key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(Current.strings, key, defaultValue); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Current));
            loadedStamp = Stamp(FilePath);
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

        /// <summary>Keys missing from the text keep the field's default.</summary>
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

        /// <summary>
        /// The engine's rules: public fields and [SerializeField] private fields, never properties or
        /// [NonSerialized] fields; a null string is written as "", a null list or array as empty and a
        /// null [Serializable] object as one with its defaults.
        /// </summary>
        class UnityFieldsResolver : DefaultContractResolver
        {
            /// <summary>
            /// Any field type that Newtonsoft can write is taken here, so a public Dictionary field
            /// is written and read back, whereas the engine's JsonUtility skips dictionaries.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!Attribute.IsDefined(f, typeof(NonSerializedAttribute)) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                            fields.Add(f);
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                property.ValueProvider = new NoNulls(property.ValueProvider, ((FieldInfo)member).FieldType);
                return property;
            }
        }

        class NoNulls : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;

            public NoNulls(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }

            public void SetValue(object target, object value) { inner.SetValue(target, value); }

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null) return value;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                bool serializableClass = Attribute.IsDefined(type, typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type);
                if ((typeof(IList).IsAssignableFrom(type) || serializableClass) && type.GetConstructor(Type.EmptyTypes) != null)
                    return Activator.CreateInstance(type);
                return null;
            }
        }
    }
}

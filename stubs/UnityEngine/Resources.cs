// Unity engine stand-in: Resources (files under <app base>/Resources) and JsonUtility (handed on to Newtonsoft.Json).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            var basePath = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var wantsText = systemTypeInstance == typeof(TextAsset);
            if (!wantsText && File.Exists(basePath + ".asset.json"))
                return LoadAsset(File.ReadAllText(basePath + ".asset.json"), systemTypeInstance);
            foreach (var ext in new[] { ".json", ".txt", ".bytes", "" })
            {
                var file = basePath + ext;
                if (!File.Exists(file)) continue;
                if (!wantsText && ext == ".json")
                {
                    var asset = LoadAsset(File.ReadAllText(file), systemTypeInstance);
                    if (asset != null) return asset;
                }
                var text = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                return systemTypeInstance.IsInstanceOfType(text) ? text : null;
            }
            return null;
        }

        static Object LoadAsset(string json, Type wanted)
        {
            JObject o;
            try
            {
                o = JObject.Parse(json);
            }
            catch (JsonReaderException)
            {
                return null;
            }
            var typeName = (string)o["type"];
            if (typeName == null) return null;
            var type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || !wanted.IsAssignableFrom(type))
                return null;
            var asset = ScriptableObject.CreateInstance(type);
            if (o["fields"] is JObject fields)
                JsonConvert.PopulateObject(fields.ToString(), asset);
            return asset;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsResolver() };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        /// <summary>
        /// Newtonsoft also accepts top-level arrays and primitives here, which Unity's JsonUtility
        /// rejects.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        /// <summary>Like the engine's serializer: public fields and [SerializeField] fields, no properties.</summary>
        class FieldsResolver : DefaultContractResolver
        {
            /// <summary>
            /// Dictionary fields are serialized here, whereas Unity's JsonUtility skips them.
            /// </summary>
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
    }
}

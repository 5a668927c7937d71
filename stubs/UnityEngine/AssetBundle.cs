// Stand-in for Unity's AssetBundle: the bundle file is JSON (asset path -> object graph) read with
// Newtonsoft. Objects with an "$id" may be referenced with "$ref" from anywhere in the file;
// fields are filled the Unity way; a GameObject lists its components and children.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static bool loading;
        internal static readonly List<GameObject> loaded = new List<GameObject>();
        readonly Dictionary<string, object> assets = new Dictionary<string, object>();

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out object asset) ? asset as T : null;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            JObject root = JObject.Parse(File.ReadAllText(path));
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !new[] { "System", "Microsoft", "Newtonsoft", "0Harmony", "Mono", "netstandard", "mscorlib", "xunit" }.Any(a.FullName.StartsWith))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => t.IsPublic && !t.IsGenericTypeDefinition && t.Namespace?.StartsWith("System") != true)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            var made = new Dictionary<string, object>();
            var definitions = new List<(JObject json, object obj)>();
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            loading = true;
            try
            {
                // Every object with an $id is made first and replaced by a reference, so a
                // reference may come before its definition; then each is filled in.
                foreach (JObject json in root.Descendants().OfType<JObject>().Where(o => o["$id"] != null).ToList())
                {
                    string id = (string)json["$id"];
                    // A "$type" is a bare class name, matched against the public types of the
                    // loaded assemblies, with the first one winning when names clash. An unknown
                    // name throws KeyNotFoundException, where Unity reads the types from the
                    // bundle's own serialized data.
                    made[id] = Activator.CreateInstance(types[(string)json["$type"]], true);
                    definitions.Add((json, made[id]));
                    json.Replace(new JObject(new JProperty("$ref", id)));
                    json.Remove("$id");
                    json.Remove("$type");
                }
                var serializer = JsonSerializer.Create(new JsonSerializerSettings
                {
                    ContractResolver = new UnityFields(),
                    ReferenceResolverProvider = () => new References(made),
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new ShortNames(types),
                });
                foreach (var (json, obj) in definitions) serializer.Populate(json.CreateReader(), obj);
                foreach (GameObject g in loaded) Wire(g);
                // Only the root's top-level properties become named assets, and each must hold a
                // "$ref".
                foreach (JProperty asset in root.Properties()) bundle.assets[asset.Name] = made[(string)asset.Value["$ref"]];
            }
            finally
            {
                loading = false;
                loaded.Clear();
            }
            return bundle;
        }

        static void Wire(GameObject g)
        {
            Transform loaded = g.components.Skip(1).OfType<Transform>().FirstOrDefault();
            if (loaded is not null)
            {
                g.components.Remove(loaded);
                g.components[0] = loaded;
            }
            foreach (Component c in g.components) c.gameObject = g;
            foreach (GameObject child in g.children ?? [])
            {
                Wire(child);
                child.transform.SetParent(g.transform);
            }
            g.children = null;
        }

        class UnityFields : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type type) => typeof(Object).IsAssignableFrom(type) ? CreateObjectContract(type) : base.CreateContract(type);

            protected override List<MemberInfo> GetSerializableMembers(Type type) => SerializedFields(type).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        class References(Dictionary<string, object> made) : IReferenceResolver
        {
            public object ResolveReference(object context, string reference) => made[reference];
            public string GetReference(object context, object value) => made.First(p => p.Value == value).Key;
            public bool IsReferenced(object context, object value) => made.ContainsValue(value);
            public void AddReference(object context, string reference, object value) => made[reference] = value;
        }

        class ShortNames(Dictionary<string, Type> types) : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName) => types[typeName];
            public void BindToName(Type serializedType, out string assemblyName, out string typeName) => (assemblyName, typeName) = (null, serializedType.Name);
        }
    }
}

// Stand-in for Unity's serialization and assets (UnityEngine: Instantiate's copy, JsonUtility, PlayerPrefs,
// Resources, TextAsset). A prefab in the game's Resources folder is a JSON file: each node has a name, an active
// flag, its components (type and the fields that differ from the script's defaults) and its children. A field
// that refers to an object inside the prefab gives its path ("/" is the root, "/Canvas/Menu" a descendant); any
// other string given to an object field names another resource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Prefabs
    {
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Arrays of arrays, lists of lists and multidimensional arrays pass this check,
            // although Unity's serializer does not serialize nested collections.
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute)) && !t.IsAbstract && !t.IsGenericTypeDefinition;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true)
            : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Unity's serializer never leaves a serialized string, array, list or plain class null.</summary>
        internal static void FillNulls(object obj, int depth = 0)
        {
            // The depth cut-off here is lower than Unity's serialization depth limit of 10 levels.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(obj) != null || t.IsValueType || typeof(Object).IsAssignableFrom(t)) continue;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                if (!(v is IList) && !(v is string)) FillNulls(v, depth + 1);
                f.SetValue(obj, v);
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    return copy;
                case IList list when v.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            if (v.GetType().IsValueType) return v;
            object clone = New(v.GetType());
            CopyFields(v, clone, map);
            return clone;
        }

        /// <summary>Instantiate: a deep copy whose references into the copied hierarchy point at the copies.</summary>
        internal static Object Clone(Object original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)New(so.GetType());
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            GameObject root;
            EngineLoop.BuildingClone = true;
            try { root = Shell(src, map); }
            finally { EngineLoop.BuildingClone = false; }
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            root.name = src.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (hasPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            foreach (GameObject go in map.Values.OfType<GameObject>()) EngineLoop.Register(go);
            if (root.activeInHierarchy) EngineLoop.RunAwakeEnable(root);
            return (Object)map[original];
        }

        private static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go._activeSelf = src._activeSelf;
            if (src.transform is RectTransform) go.UseRectTransform();
            src.transform.CopyTo(go.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform._children)
                Shell(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        // ---------- JSON values, shared by JsonUtility and the prefab loader ----------

        internal static object FromJson(JsonElement e, Type t, Func<string, Type, object> resolve, object existing = null)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt32());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return resolve?.Invoke(e.GetString(), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => FromJson(x, t.GetElementType(), resolve)).ToArray();
                Array a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in e.EnumerateArray()) list.Add(FromJson(x, t.GetGenericArguments()[0], resolve));
                return list;
            }
            object obj = existing ?? New(t);
            ReadFields(e, obj, resolve);
            return obj;
        }

        internal static void ReadFields(JsonElement e, object obj, Func<string, Type, object> resolve)
        {
            if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: an object was expected.");
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(obj, FromJson(value, f.FieldType, resolve));
        }

        internal static void WriteJson(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt32(en)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                // Any Object reference is written as an empty JSON object, whereas Unity's
                // JsonUtility writes it with its instanceID.
                case Object _: w.WriteStartObject(); w.WriteEndObject(); return;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list) WriteJson(w, item);
                    w.WriteEndArray();
                    return;
            }
            if (v.GetType().IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            w.WriteStartObject();
            foreach (FieldInfo f in SerializedFields(v.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteJson(w, f.GetValue(v));
            }
            w.WriteEndObject();
        }

        // ---------- Prefab files ----------

        internal static GameObject LoadPrefab(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            var pending = new List<(Component comp, JsonElement fields)>();
            GameObject root;
            EngineLoop.BuildingTemplate = true;
            try { root = BuildNode(doc.RootElement, pending); }
            finally { EngineLoop.BuildingTemplate = false; }
            object Resolve(string path, Type type)
            {
                if (string.IsNullOrEmpty(path)) return null;
                if (!path.StartsWith("/")) return Resources.Load(path, type);
                Transform t = path == "/" ? root.transform : root.transform.Find(path.Substring(1).TrimEnd('/'));
                if (t == null) throw new ArgumentException($"Prefab {root.name}: no object at {path}");
                if (type == typeof(GameObject)) return t.gameObject;
                return t.gameObject.GetComponent(type) ?? throw new ArgumentException($"Prefab {root.name}: no {type.Name} at {path}");
            }
            foreach (var (comp, fields) in pending) ReadFields(fields, comp, Resolve);
            return root;
        }

        private static GameObject BuildNode(JsonElement node, List<(Component, JsonElement)> pending)
        {
            var go = new GameObject(node.GetProperty("name").GetString());
            if (node.TryGetProperty("active", out JsonElement active)) go._activeSelf = active.GetBoolean();
            if (node.TryGetProperty("layer", out JsonElement layer)) go.layer = LayerMask.NameToLayer(layer.GetString());
            if (node.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (node.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = FindType(typeName) ?? throw new ArgumentException("Unknown component type " + typeName);
                    Component comp;
                    if (type == typeof(RectTransform)) { go.UseRectTransform(); comp = go.transform; }
                    else comp = go.GetComponent(type) ?? go.AddComponent(type);
                    if (c.TryGetProperty("fields", out JsonElement fields)) pending.Add((comp, fields.Clone()));
                }
            if (node.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    BuildNode(child, pending).transform.SetParent(go.transform, false);
            return go;
        }

        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type found)) return found;
            found = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.Name == name || t.FullName == name));
            return _types[name] = found;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                Prefabs.WriteJson(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Fields missing from the text keep their defaults; malformed text throws.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            using JsonDocument doc = JsonDocument.Parse(json);
            // Any type is created here, including MonoBehaviour and ScriptableObject types. For
            // those, Unity's JsonUtility.FromJson throws and FromJsonOverwrite must be used, and
            // Unity also rejects a top-level array, which parses here.
            return (T)Prefabs.FromJson(doc.RootElement, typeof(T), null);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                try { _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)); }
                catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException) { }
                return _values ??= new Dictionary<string, string>();
            }
        }

        internal static void Unload() => _values = null;
        /// <summary>
        /// Only strings are stored, because the int and float accessors of Unity's PlayerPrefs, and
        /// DeleteKey and DeleteAll, are not provided.
        /// </summary>
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// Values stay in memory until Save. Unity also writes preferences when the application
        /// quits, but nothing here saves on Quit, and Reset drops unsaved values by unloading them.
        /// </summary>
        public static void SetString(string key, string value) => Values[key] = value;

        /// <summary>Writes every key to a file in the persistent data folder.</summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    /// <summary>Loads from the game's Resources folder beside the program: prefabs, text and sound files.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (_cache.TryGetValue(path, out Object cached)) return type.IsInstanceOfType(cached) ? cached : null;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .FirstOrDefault(f => Path.ChangeExtension(Path.GetRelativePath(folder, f), null).Replace('\\', '/') == path)
                : null;
            if (file == null) return null;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".prefab": asset = Prefabs.LoadPrefab(File.ReadAllText(file)); break;
                case ".wav": asset = AudioClip.FromWav(name, File.ReadAllBytes(file)); break;
                // Every file other than .prefab and .wav loads as a TextAsset of its text, so an
                // image or other binary file comes back as text, where Unity imports it as a
                // texture or its own asset type.
                default: asset = new TextAsset(File.ReadAllText(file)); break;
            }
            asset.name = name;
            _cache[path] = asset;
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }
}

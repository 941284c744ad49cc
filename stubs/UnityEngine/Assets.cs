// Stand-in for the Unity engine's asset loading (AssetBundle, Resources, Addressables). Assets come
// from text files in one format: the game's assets from stubs/assets.txt, the plug-in's bundle from
// its own file. Each "= key" line starts an asset: a "= key : Type" line makes a plain asset of that
// type; otherwise the indented lines below it are a GameObject tree, each line
// "Name | Component field=value; field.sub[0]=value | Component ...". A value "@key" loads another
// asset of the same file, "#Child/Path" points at a node of the same tree. Not the Unity engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Stubs.AssetFile file;
        private AssetBundle(Stubs.AssetFile file) { this.file = file; }
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle(new Stubs.AssetFile(path)) { name = Path.GetFileName(path) } : null;
        public T LoadAsset<T>(string name) where T : Object => file.Has(name) ? file.Load<T>(name) : null;
    }

    public static class Resources
    {
        /// <summary>
        /// An unknown path throws KeyNotFoundException in this stub, and an asset of another type
        /// throws InvalidCastException. Unity's Resources.Load returns null in both cases.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Stubs.AssetFile.Game.Load<T>(path);
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T Result => result;
        public T WaitForCompletion() => result;
    }

    public static class Addressables
    {
        /// <summary>
        /// The asset is loaded at once, so the handle is already complete and WaitForCompletion
        /// only hands back the result. A missing key throws here, where Addressables gives a failed
        /// handle instead. A key that is not a string fails the cast, although Addressables also
        /// accepts other kinds of key.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new AsyncOperationHandle<T>(Stubs.AssetFile.Game.Load<T>((string)key));
    }
}

namespace Stubs
{
    using UnityEngine;

    /// <summary>Reads one asset text file and builds each asset once, on first load.</summary>
    public class AssetFile
    {
        private static AssetFile game;
        public static AssetFile Game => game ?? (game = new AssetFile(Path.Combine(Path.GetDirectoryName(typeof(AssetFile).Assembly.Location), "assets.txt")));

        private readonly Dictionary<string, List<string>> entries = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, Object> built = new Dictionary<string, Object>();

        public AssetFile(string path)
        {
            List<string> current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("//")) continue;
                if (raw.StartsWith("= ")) entries[raw.Substring(2).Trim()] = current = new List<string>();
                else current.Add(raw);
            }
        }

        public IEnumerable<string> Keys => entries.Keys.Select(k => k.Split(':')[0].Trim());
        public bool Has(string key) => Keys.Contains(key);

        public T Load<T>(string key) where T : Object
        {
            if (!built.TryGetValue(key, out Object asset))
            {
                var entry = entries.FirstOrDefault(e => e.Key.Split(':')[0].Trim() == key);
                if (entry.Key == null) throw new KeyNotFoundException("No asset '" + key + "' in the stand-in asset data.");
                built[key] = asset = entry.Key.Contains(":") ? BuildPlain(entry.Key.Split(':')[1].Trim()) : BuildTree(entry.Value);
                asset.name = key.Split('/').Last().Split('.')[0];
            }
            if (asset is T t) return t;
            // an image loads as a texture or as a sprite, as the engine imports it both ways
            if (asset is Texture2D && typeof(T) == typeof(Sprite) || asset is Sprite && typeof(T) == typeof(Texture))
            {
                if (!built.TryGetValue(key + "|" + typeof(T).Name, out Object other))
                    built[key + "|" + typeof(T).Name] = other = BuildPlain(typeof(T) == typeof(Sprite) ? "Sprite" : "Texture2D");
                other.name = asset.name;
                return (T)other;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            throw new InvalidCastException("Asset '" + key + "' is a " + asset.GetType().Name + ", not a " + typeof(T).Name + ".");
        }

        private static Object BuildPlain(string typeName)
        {
            Type type = FindType(typeName);
            return typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
        }

        private GameObject BuildTree(List<string> lines)
        {
            var stack = new List<GameObject>();
            var settings = new List<(Component, string)>();
            GameObject root = null;
            foreach (string line in lines)
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split('|');
                var go = new GameObject(parts[0].Trim(), false);
                if (depth == 0) root = go;
                else go.transform.SetParent(stack[depth - 1].transform, false);
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                foreach (string part in parts.Skip(1))
                {
                    string text = part.Trim();
                    int space = text.IndexOf(' ');
                    string typeName = space < 0 ? text : text.Substring(0, space);
                    Component c = typeName == "Transform" ? go.transform : go.AddComponent(FindType(typeName));
                    if (space >= 0) settings.Add((c, text.Substring(space + 1)));
                }
            }
            foreach (var (component, text) in settings)
                foreach (string setting in text.Split(';').Where(s => s.Contains("=")))
                {
                    int eq = setting.IndexOf('=');
                    SetPath(component, setting.Substring(0, eq).Trim(), setting.Substring(eq + 1).Trim(), root);
                }
            return root;
        }

        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        private static Type FindType(string name)
        {
            if (typeCache.TryGetValue(name, out var t)) return t;
            t = typeof(AssetFile).Assembly.GetTypes().FirstOrDefault(x => x.FullName == name)
                ?? typeof(AssetFile).Assembly.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Object).IsAssignableFrom(x));
            return typeCache[name] = t ?? throw new TypeLoadException("No stand-in type " + name);
        }

        /// <summary>Sets a dotted field path such as "data.WwiseObjectReference.ObjectName" or "baseRendererInfos[0].defaultMaterial".</summary>
        private void SetPath(object target, string path, string value, GameObject root)
        {
            string[] steps = path.Split('.');
            var chain = new List<(object owner, FieldInfo field, int index)>();
            object current = target;
            foreach (string step in steps)
            {
                int index = -1;
                string fieldName = step;
                if (step.EndsWith("]"))
                {
                    int open = step.IndexOf('[');
                    index = int.Parse(step.Substring(open + 1, step.Length - open - 2));
                    fieldName = step.Substring(0, open);
                }
                FieldInfo field = current.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new MissingFieldException(current.GetType().Name, fieldName);
                chain.Add((current, field, index));
                object next = field.GetValue(current);
                if (index >= 0)
                {
                    var array = (Array)next;
                    if (array == null || array.Length <= index)
                    {
                        var grown = Array.CreateInstance(field.FieldType.GetElementType(), index + 1);
                        array?.CopyTo(grown, 0);
                        field.SetValue(current, array = grown);
                    }
                    next = array.GetValue(index);
                    if (next == null && step != steps.Last()) next = Activator.CreateInstance(field.FieldType.GetElementType(), true);
                }
                else if (next == null && step != steps.Last()) next = Activator.CreateInstance(field.FieldType, true);
                current = next;
            }
            // write the value at the end, then each struct or new object back up the chain
            object written = null;
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                var (owner, field, index) = chain[i];
                Type type = index >= 0 ? field.FieldType.GetElementType() : field.FieldType;
                object v = i == chain.Count - 1 ? Parse(type, value, root) : written;
                if (index >= 0) ((Array)field.GetValue(owner)).SetValue(v, index);
                else field.SetValue(owner, v);
                written = owner;
            }
        }

        private object Parse(Type type, string value, GameObject root)
        {
            if (value.StartsWith("@")) return typeof(Object).IsAssignableFrom(type) ? (object)LoadAny(value.Substring(1), type) : null;
            if (value.StartsWith("#"))
            {
                Transform node = value == "#" ? root.transform : root.transform.Find(value.Substring(1));
                if (type == typeof(Transform)) return node;
                if (type == typeof(GameObject)) return node.gameObject;
                return node.GetComponent(type);
            }
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(List<int>)) return value.Split(',').Select(int.Parse).ToList();
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private Object LoadAny(string key, Type type)
        {
            AssetFile file = Has(key) ? this : Game;
            return (Object)typeof(AssetFile).GetMethod(nameof(Load)).MakeGenericMethod(type).Invoke(file, new object[] { key });
        }
    }
}

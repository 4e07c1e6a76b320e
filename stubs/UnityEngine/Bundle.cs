// Stand-in for the game engine (UnityEngine): asset bundles read from a plain text listing of blank placeholders, and Resources. Not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    // Bundle file: one asset a line, "<Type> <name>". A GameObject's indented lines are
    // "<child/path> [<Component>] [field=value ...]" ("." is the object itself; "path field=value" sets the transform).
    // Values: numbers, text, "x,y,z" vectors (euler angles for rotations), "a|b" arrays, a child path for a
    // GameObject/Component field, an asset name for another asset. "ChildLocator Name=child/path ..." fills
    // the locator's transformPairs. Types are found by simple name among the stand-in's. '#' starts a comment.
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> open = new Dictionary<string, AssetBundle>();
        readonly List<(string type, string name, List<string> lines)> defs = new List<(string, string, List<string>)>();
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            var full = Path.GetFullPath(path);
            // A path that is already open gives back the same bundle here, whereas the engine
            // refuses a second load of an already loaded bundle and returns null.
            if (open.TryGetValue(full, out var b)) return b;
            if (!File.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            b = new AssetBundle { name = Path.GetFileName(full) };
            foreach (var raw in File.ReadAllLines(full))
            {
                var l = raw.Split('#')[0].TrimEnd();
                if (l.Trim().Length == 0) continue;
                if (char.IsWhiteSpace(l[0])) b.defs.Last().lines.Add(l.Trim());
                else { var p = l.Split(new[] { ' ' }, 2); b.defs.Add((p[0], p[1].Trim(), new List<string>())); }
            }
            return open[full] = b;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        Object LoadAsset(string name, Type type)
        {
            var d = defs.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
            if (d.name == null) return null;
            var o = Make(d);
            return type.IsInstanceOfType(o) ? o : null;
        }
        public T[] LoadAllAssets<T>() where T : Object => defs.Select(Make).OfType<T>().ToArray();

        Object Make((string type, string name, List<string> lines) d)
        {
            if (made.TryGetValue(d.name, out var o)) return o;
            var t = TypeOf(d.type);
            if (t == typeof(GameObject))
            {
                var g = new GameObject(d.name, true, typeof(Transform));
                made[d.name] = g;
                foreach (var l in d.lines)
                {
                    var m = Regex.Match(l, @"^(\S+)(?:\s+(?!\S*=)(\S+))?(.*)$");
                    var tr = Child(g.transform, m.Groups[1].Value);
                    Component c = tr;
                    if (m.Groups[2].Success)
                    {
                        var ct = TypeOf(m.Groups[2].Value);
                        c = tr.GetComponent(ct) ?? tr.gameObject.AddComponent(ct);
                    }
                    Assign(c, m.Groups[3].Value, g.transform);
                }
                return g;
            }
            o = (Object)Create(t);
            o.name = d.name;
            made[d.name] = o;
            if (d.lines.Count > 0) Assign(o, string.Join(" ", d.lines), null);
            return o;
        }

        static Transform Child(Transform root, string path)
        {
            var t = root;
            foreach (var n in path.Split('/').Where(n => n != "."))
            {
                var k = t.Find(n);
                if (k == null) (k = new GameObject(n, true, typeof(Transform)).transform).SetParent(t, false);
                t = k;
            }
            return t;
        }

        void Assign(object target, string text, Transform root)
        {
            var pairs = Regex.Matches(text, @"(\w+)=(.*?)(?=\s+\w+=|\s*$)").Cast<Match>().Select(m => (k: m.Groups[1].Value, v: m.Groups[2].Value)).ToList();
            var type = target.GetType();
            var tp = type.GetField("transformPairs");
            if (type.Name == "ChildLocator" && tp != null)
            {
                var et = tp.FieldType.GetElementType();
                var arr = Array.CreateInstance(et, pairs.Count);
                for (int i = 0; i < pairs.Count; i++)
                {
                    var e = Activator.CreateInstance(et);
                    et.GetField("name").SetValue(e, pairs[i].k);
                    et.GetField("transform").SetValue(e, Child(root, pairs[i].v));
                    arr.SetValue(e, i);
                }
                tp.SetValue(target, arr);
            }
            else foreach (var (k, v) in pairs)
            {
                var f = type.GetField(k) ?? throw new ArgumentException($"bundle: {type.Name} has no field {k}");
                f.SetValue(target, Convert(f.FieldType, v, root));
            }
        }

        object Convert(Type t, string v, Transform root)
        {
            var n = v.Split(',').Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : 0).ToArray();
            if (t.IsArray) { var parts = v.Split('|'); var a = Array.CreateInstance(t.GetElementType(), parts.Length); for (int i = 0; i < parts.Length; i++) a.SetValue(Convert(t.GetElementType(), parts[i], root), i); return a; }
            if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
            if (t == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
            if (t == typeof(GameObject)) return Child(root, v).gameObject;
            if (typeof(Component).IsAssignableFrom(t)) return Child(root, v).GetComponent(t);
            if (typeof(Object).IsAssignableFrom(t)) return LoadAsset(v, t);
            return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static Type TypeOf(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            t = typeof(Object).Assembly.GetTypes().Where(x => x.Name == name && typeof(Object).IsAssignableFrom(x))
                .OrderBy(x => x.Namespace == "UnityEngine" ? 0 : 1).FirstOrDefault() ?? throw new ArgumentException("bundle: unknown type " + name);
            return types[name] = t;
        }

        // A blank instance: the constructor with the fewest parameters, each given a plain value.
        internal static object Create(Type t)
        {
            var c = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(x => x.GetParameters().Length).First();
            return c.Invoke(c.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Any path gives a new blank asset named after it here, whereas the engine returns its own
        /// built-in resource and null for an unknown path.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { var o = (T)AssetBundle.Create(typeof(T)); o.name = path; return o; }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Find(typeof(T), true).Cast<T>().ToArray();
    }
}

// Stand-in for the game engine (UnityEngine): the transform hierarchy and Instantiate's copying. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Read-only here, unlike Unity, where parent also has a setter; only SetParent moves a
        /// transform in this stub.
        /// </summary>
        public Transform parent => _parent;
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
            var was = gameObject.Live ? gameObject.Enabled() : null;
            _parent?.kids.Remove(this);
            _parent = p;
            p?.kids.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; var ps = p != null ? p.lossyScale : Vector3.one; localScale = new Vector3(sc.x / ps.x, sc.y / ps.y, sc.z / ps.z); }
            if (p != null && p.gameObject.isPrefab != gameObject.isPrefab) { gameObject.SetPrefab(p.gameObject.isPrefab); Copier.Wake(gameObject); }
            else if (was != null) gameObject.Changed(was);
        }

        public Vector3 position { get => _parent == null ? localPosition : _parent.TransformPoint(localPosition); set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => _parent == null ? localRotation : _parent.rotation * localRotation; set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 TransformPoint(Vector3 p) { var l = localPosition + localRotation * Vector3.Scale(localScale, p); return _parent == null ? l : _parent.TransformPoint(l); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            p = Quaternion.Inverse(localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
        public void LookAt(Vector3 p) { if (p != position) rotation = Quaternion.LookRotation(p - position); }

        public int childCount => kids.Count;
        public Transform GetChild(int i) => kids[i];
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.kids.FirstOrDefault(k => k.name == n)) == null) return null;
            return t;
        }
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
        internal IEnumerable<GameObject> All() => kids.ToArray().SelectMany(k => k.All()).Prepend(gameObject);
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Plain fields that place and size nothing, unlike Unity, where setting anchoredPosition
        /// or sizeDelta moves and resizes the rectangle.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), anchoredPosition, sizeDelta = new Vector2(100, 100);
    }

    // Instantiate: a copy of the hierarchy, its fields copied as the engine serializes them (public or [SerializeField];
    // arrays, lists and plain objects cloned), references into the hierarchy pointing at the copy, assets shared.
    static class Copier
    {
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Copy(Object src, Transform parent, bool worldStays, bool noWake = false, bool prefab = false)
        {
            if (src is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefEq());
            var go = src as GameObject ?? (src as Component)?.gameObject;
            if (go == null)
            {
                var o = (Object)clone.Invoke(src, null);
                o.name = src.name + "(Clone)";
                Fields(src, o, map, true);
                return o;
            }
            var root = Shell(go, map);
            foreach (var kv in map.ToArray()) if (kv.Key is Component c) Fields(c, kv.Value, map, true);
            root.name = go.name + "(Clone)";
            root.transform._parent = null;
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (!prefab && (parent == null || !parent.gameObject.isPrefab)) root.SetPrefab(false);
            if (!noWake) Wake(root);
            return (Object)map[src];
        }
        internal static void Wake(GameObject g)
        {
            if (g == null || !g.Live || !g.activeInHierarchy) return;
            foreach (var x in g.transform.All().ToArray())
                foreach (var c in x.comps.ToArray()) if (c is Behaviour b && !b.destroyed && x.activeInHierarchy && (!b.awoken || b.enabled)) b.Activate();
        }

        static GameObject Shell(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name, true) { layer = s.layer, activeSelf = s.activeSelf };
            map[s] = g;
            foreach (var c in s.comps) g.Attach((Component)(map[c] = Activator.CreateInstance(c.GetType(), true)));
            foreach (var k in s.transform.kids)
            {
                var kt = Shell(k.gameObject, map).transform;
                kt._parent = g.transform;
                g.transform.kids.Add(kt);
            }
            return g;
        }

        static void Fields(object src, object dst, Dictionary<object, object> map, bool unity)
        {
            for (var t = src.GetType(); t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(F))
                    if (!f.IsInitOnly && (!unity || t == typeof(Transform) || t == typeof(RectTransform)
                        || !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        f.SetValue(dst, Value(f.GetValue(src), map));
            if (unity && src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
        }

        static object Value(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is Delegate || v is MemberInfo) return v;
            // Through the map, a plain object shared by two fields stays shared in the copy,
            // unlike Unity's default serialization, which gives each field its own copy.
            if (!t.IsValueType && map.TryGetValue(v, out var done)) return done;
            // Any class or struct is cloned here, even one without [Serializable], unlike Unity,
            // which leaves fields of such types out of the copy.
            var c = v is Array a ? a.Clone() : clone.Invoke(v, null);
            if (!t.IsValueType) map[v] = c;
            if (c is Array r) { if (r.Rank == 1) for (int i = 0; i < r.Length; i++) r.SetValue(Value(r.GetValue(i), map), i); }
            else Fields(v, c, map, false);
            return c;
        }
    }

    sealed class RefEq : IEqualityComparer<object>
    {
        public new bool Equals(object a, object b) => ReferenceEquals(a, b);
        public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
}

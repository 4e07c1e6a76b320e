// Stand-in for the game engine (UnityEngine): objects, game objects, components, behaviours, time and the loop. Not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().Name + ")";
        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Copier.Copy(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)Copier.Copy(original, null, false, true);
            var t = c is GameObject g ? g.transform : (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            Copier.Wake(t?.gameObject);
            return c;
        }
        // A copy that is a prefab: no lifecycle calls (PrefabAPI.InstantiateClone).
        internal static GameObject InstantiatePrefab(GameObject g) { var c = (GameObject)Copier.Copy(g, null, false, true, true); c.name = g.name; return c; }

        // Inside EngineLoop.Advance a live object goes at the end of the step; otherwise (and for prefabs) at once.
        public static void Destroy(Object o)
        {
            if (!o) return;
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (EngineLoop.inStep && g != null && !g.isPrefab) EngineLoop.doomed.Add(o);
            else DestroyImmediate(o);
        }
        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject g) g.Kill();
            else if (o is Component c && !(c is Transform))
            {
                var go = c.gameObject;
                if (c is Behaviour b && b.awoken) { if (go.Live && go.activeInHierarchy && b.enabled) b.Call("OnDisable"); b.Call("OnDestroy"); }
                go?.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();
        internal static IEnumerable<Object> Find(Type t, bool all) =>
            GameObject.live.ToArray().Where(g => g && (all || g.activeInHierarchy)).SelectMany(g => g.comps.Prepend<Object>(g))
                .Where(c => t.IsInstanceOfType(c) && (all || !(c is Behaviour b) || b.enabled));
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        public Transform transform;
        internal bool activeSelf = true, isPrefab;
        public int layer;
        internal bool Live => !isPrefab && !destroyed;
        public GameObject(string name) : this(name, false, typeof(Transform)) { }
        public GameObject(string name, params Type[] components) : this(name, false, components.Prepend(typeof(Transform)).ToArray()) { }
        internal GameObject(string name, bool prefab, params Type[] components)
        {
            this.name = name; isPrefab = prefab;
            if (!prefab) live.Add(this);
            foreach (var t in components.Distinct()) AddComponent(t);
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        internal void SetPrefab(bool p)
        {
            foreach (var g in transform.All())
                if (g.isPrefab != p) { g.isPrefab = p; if (p) live.Remove(g); else live.Add(g); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            var on = Live ? Enabled() : null;
            activeSelf = value;
            if (on != null) Changed(on);
        }
        internal List<Behaviour> Enabled() => transform.All().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<Behaviour>().Where(b => b.enabled && b.awoken).ToList();
        internal void Changed(List<Behaviour> was)
        {
            if (!activeInHierarchy) foreach (var b in was) b.Call("OnDisable");
            else if (was.Count == 0) Copier.Wake(this);
        }
        internal void Kill()
        {
            if (destroyed) return;
            foreach (var ch in transform.kids.ToArray()) ch.gameObject.Kill();
            bool act = Live && activeInHierarchy;
            foreach (var c in comps.ToArray())
                if (c is Behaviour b && b.awoken) { if (act && b.enabled) b.Call("OnDisable"); b.Call("OnDestroy"); }
            foreach (var c in comps) c.destroyed = true;
            destroyed = true;
            transform._parent?.kids.Remove(transform);
            live.Remove(this);
        }

        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform) && transform != null) return transform;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true)) if (!GetComponent(r.t)) AddComponent(r.t);
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            if (c is Behaviour b && Live && activeInHierarchy) b.Activate();
            return c;
        }
        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { transform = t; comps.Insert(0, t); }
            else comps.Add(c);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool inactive = false) => GetComponentsInChildren<T>(inactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool inactive = false) =>
            transform.All().Where(g => inactive || g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent) if (t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set => gameObject.name = value; }
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool inactive = false) => gameObject.GetComponentInChildren<T>(inactive);
        public T[] GetComponentsInChildren<T>(bool inactive = false) => gameObject.GetComponentsInChildren<T>(inactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject == null || !gameObject.Live || !gameObject.activeInHierarchy) return;
                if (!awoken) Activate(); else Call(value ? "OnEnable" : "OnDisable");
            }
        }
        // Awake once (when first on a live, active object), then OnEnable if enabled.
        internal void Activate()
        {
            if (!awoken) { awoken = true; Call("Awake"); if (destroyed || !gameObject.activeInHierarchy) return; }
            if (_enabled) Call("OnEnable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        // Lifecycle methods of MonoBehaviours, any access level; an exception is logged and the game goes on.
        internal void Call(string m)
        {
            if (!(this is MonoBehaviour)) return;
            var t = GetType();
            if (!cache.TryGetValue((t, m), out var f))
                for (var x = t; x != typeof(MonoBehaviour) && f == null; x = x.BaseType)
                    f = cache[(t, m)] = x.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            try { f?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// CreateInstance here calls no lifecycle method, unlike Unity, which runs Awake and
        /// OnEnable on the new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Collider : Component
    {
        internal virtual Vector3 Size => Vector3.zero;
        internal virtual Vector3 Center => Vector3.zero;
        /// <summary>
        /// The box is the local size scaled by lossyScale and ignores rotation, unlike Unity, whose
        /// bounds enclose the collider as it is rotated in the world.
        /// </summary>
        public Bounds bounds => new Bounds(transform.TransformPoint(Center), Vector3.Scale(transform.lossyScale, Size));
        /// <summary>
        /// Gives the nearest point of that box, unlike Unity, which finds the nearest point on the
        /// collider's own shape, such as a capsule's rounded ends.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
    }
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        public Vector3 center;
        public int direction = 1;
        internal override Vector3 Center => center;
        internal override Vector3 Size { get { float d = 2 * radius, h = Math.Max(height, d); return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d); } }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { internal Type t; public RequireComponent(Type t) => this.t = t; }

    public static class Debug
    {
        public static void Log(object m) => Console.Out.WriteLine(m);
        /// <summary>
        /// Writes to standard output just as Log does, unlike Unity, which records the message as
        /// an error.
        /// </summary>
        public static void LogError(object m) => Console.Out.WriteLine(m);
    }

    public static class Time
    {
        public static float time, deltaTime, unscaledDeltaTime, fixedDeltaTime = 0.02f, timeScale = 1f;
    }

    // Stand-in only: the host advances time; each frame (at most fixedDeltaTime long) runs the fixed steps due,
    // then Start (first time), Update and LateUpdate on live, active, enabled behaviours; Destroy lands at its end.
    public static class EngineLoop
    {
        static double time, fixedTime;
        internal static bool inStep;
        internal static readonly List<Object> doomed = new List<Object>();

        public static void Advance(float seconds)
        {
            for (double left = seconds, u; left > 1e-7; left -= u) Frame(u = Math.Min(left, Time.fixedDeltaTime));
        }

        static void Each(string m)
        {
            foreach (var b in GameObject.live.ToArray().SelectMany(g => g.comps.ToArray()).OfType<MonoBehaviour>().ToArray())
            {
                if (b.destroyed || !b.enabled || !b.awoken || !b.gameObject.activeInHierarchy || !b.gameObject.Live) continue;
                if (!b.started) { b.started = true; b.Call("Start"); if (b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue; }
                if (m != null) b.Call(m);
            }
        }

        static void Frame(double u)
        {
            inStep = true;
            try
            {
                double d = u * Time.timeScale;
                time += d;
                Time.unscaledDeltaTime = (float)u;
                Each(null);
                for (Time.deltaTime = Time.fixedDeltaTime; fixedTime + Time.fixedDeltaTime <= time + 1e-6;)
                {
                    fixedTime += Time.fixedDeltaTime;
                    Time.time = (float)fixedTime;
                    Each("FixedUpdate");
                }
                Time.time = (float)time; Time.deltaTime = (float)d;
                Each("Update");
                Each("LateUpdate");
            }
            finally
            {
                inStep = false;
                var ds = doomed.ToArray(); doomed.Clear();
                foreach (var o in ds) Object.DestroyImmediate(o);
            }
        }
    }
}

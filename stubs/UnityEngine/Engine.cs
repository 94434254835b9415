// Stand-in for the game engine's player loop (UnityEngine): lifecycle calls, Invoke, coroutines,
// trigger overlaps and end-of-frame destruction. Engine is the stand-in's own entry point, which
// the start program and the tests use to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        class Pending { public MonoBehaviour target; public string method; public float at; }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static int requestsInFlight;

        internal static void Register(GameObject g) { lock (objects) objects.Add(g); }
        internal static List<GameObject> Objects() { lock (objects) return objects.ToList(); }

        /// <summary>Removes every object and timer: a new, empty scene.</summary>
        public static void Reset()
        {
            lock (objects)
            {
                foreach (GameObject g in objects)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                objects.Clear();
            }
            invokes.Clear(); coroutines.Clear(); destroys.Clear(); touching.Clear();
            Time.time = 0f;
        }

        static MethodInfo find(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            lock (methods)
            {
                if (!methods.TryGetValue(key, out MethodInfo m))
                {
                    for (Type t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                    methods[key] = m;
                }
                return m;
            }
        }

        /// <summary>Calls a script's message method by name, as the engine does; a throwing script is logged.</summary>
        internal static void Send(MonoBehaviour target, string name, object argument = null)
        {
            MethodInfo m = find(target.GetType(), name);
            if (m == null) return;
            try
            {
                // A message method that returns an IEnumerator (an IEnumerator Start) runs as a coroutine.
                if (m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument }) is IEnumerator routine)
                    StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static bool Has(MonoBehaviour target, string name) { return find(target.GetType(), name) != null; }

        internal static void Awaken(MonoBehaviour m)
        {
            if (m.awoken) { Send(m, "OnEnable"); return; }
            m.awoken = true;
            Send(m, "Awake");
            Send(m, "OnEnable");
        }

        internal static void ActivationChanged(GameObject g, bool active)
        {
            foreach (Transform t in g.transform.Descendants())
            {
                if (t.gameObject != g && !t.gameObject.activeSelf) continue;
                foreach (MonoBehaviour m in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active) Awaken(m);
                    else { Send(m, "OnDisable"); coroutines.RemoveAll(c => c.owner == m); }
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new Pending { target = target, method = method, at = Time.time + delay });
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        /// <summary>Runs the coroutine until it yields something to wait on, or ends.</summary>
        static void step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); c.stack.Clear(); break; }
                if (!more) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { c.stack.Push(inner); continue; }
                return;
            }
            c.done = true;
        }

        static bool waiting(Coroutine c)
        {
            object current = c.stack.Peek().Current;
            if (current is CustomYieldInstruction y) return y.keepWaiting;
            if (current is Coroutine other) return !other.done;
            return false;
        }

        internal static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original is GameObject g ? g : ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = cloneTree(source, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) copyFields(c, (Component)pair.Value, map);
            if (clone.activeInHierarchy) ActivationChanged(clone, true);
            return (T)map[original];
        }

        static GameObject cloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The clone keeps the source's name, whereas Unity's Instantiate appends "(Clone)" to
            // it.
            var clone = new GameObject(source.name);
            clone.SetActive(source.activeSelf);
            if (parent != null) clone.transform.parent = parent;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children.ToList())
                cloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        /// <summary>Copies the serialized fields (public or [SerializeField]); references into the
        /// original tree are pointed at the clone, and lists are copied.</summary>
        static void copyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
                    else if (value is IList list && f.FieldType.IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object item in list) copy.Add(item is Object io && map.TryGetValue(io, out Object m2) ? m2 : item);
                        value = copy;
                    }
                    f.SetValue(to, value);
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            lock (destroys) destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void destroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform t in g.transform.Descendants().Reverse())
                {
                    foreach (MonoBehaviour m in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (m.awoken) Send(m, "OnDestroy");
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    lock (objects) objects.Remove(t.gameObject);
                }
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
            }
            else if (obj is Component c)
            {
                // As with a whole object, no OnDisable comes before OnDestroy here.
                if (c is MonoBehaviour m && m.awoken) Send(m, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static IEnumerable<MonoBehaviour> running()
        {
            foreach (GameObject g in Objects())
                if (g.activeInHierarchy)
                    foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToList())
                        if (m.enabled && m.awoken && !m.destroyed) yield return m;
        }

        /// <summary>One frame: Start, FixedUpdate, Update, invokes, coroutines, LateUpdate, triggers,
        /// then the destruction of what was destroyed during the frame.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour m in running().Where(m => !m.started).ToList())
            {
                m.started = true;
                Send(m, "Start");
            }
            // FixedUpdate runs exactly once per frame, with the same Time.deltaTime as Update;
            // Unity runs it zero or more times per frame on its own fixed timestep.
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour m in running().Where(m => m.started).ToList()) Send(m, message);

            foreach (Pending p in invokes.Where(p => p.at <= Time.time).OrderBy(p => p.at).ToList())
            {
                invokes.Remove(p);
                if (!p.target.destroyed) Send(p.target, p.method);
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed) { coroutines.Remove(c); continue; }
                if (waiting(c)) continue;
                step(c);
                if (c.done) coroutines.Remove(c);
            }
            foreach (MonoBehaviour m in running().Where(m => m.started).ToList()) Send(m, "LateUpdate");
            // Triggers are checked after LateUpdate, whereas Unity reports them in the physics
            // step that follows FixedUpdate.
            triggers();

            List<Object> due;
            lock (destroys)
            {
                due = destroys.Where(d => d.Value <= Time.time).Select(d => d.Key).ToList();
                destroys.RemoveAll(d => d.Value <= Time.time);
            }
            foreach (Object o in due) destroyNow(o);
        }

        /// <summary>OnTriggerEnter for colliders that start to overlap; only colliders whose object
        /// has a receiver are checked against the others.</summary>
        static void triggers()
        {
            var colliders = Objects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).ToList();
            var receivers = colliders.Where(c => c.gameObject.components.OfType<MonoBehaviour>().Any(m => Has(m, "OnTriggerEnter"))).ToList();
            touching.RemoveWhere(p => p.Key.destroyed || p.Value.destroyed);
            foreach (Collider a in receivers)
                foreach (Collider b in colliders)
                {
                    if (a == b || a.destroyed || b.destroyed) continue;
                    var pair = new KeyValuePair<Collider, Collider>(a, b);
                    // Overlap is a test of spheres around the transform positions, with a.size and
                    // b.size as radii. Unity instead uses the colliders' shapes, needs a Rigidbody
                    // and an isTrigger collider, and also sends OnTriggerStay and OnTriggerExit,
                    // which are never sent here.
                    bool overlap = Vector3.Distance(a.transform.position, b.transform.position) < a.size + b.size;
                    if (!overlap) { touching.Remove(pair); continue; }
                    if (!touching.Add(pair)) continue;
                    foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(m, "OnTriggerEnter", b);
                }
        }

        /// <summary>Runs frames of game time, faster than real time; while a web request is in
        /// flight the loop waits for its reply instead of running ahead.</summary>
        public static void RunFor(float seconds, float deltaTime = 0.02f)
        {
            RunUntil(() => false, seconds, deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the game time runs out; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds, float deltaTime = 0.02f)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                for (int i = 0; i < 5000 && Volatile.Read(ref requestsInFlight) > 0; i++) Thread.Sleep(1);
                Frame(deltaTime);
                if (condition()) return true;
                Thread.Sleep(1);
            }
            return condition();
        }
    }
}

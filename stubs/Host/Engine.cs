// Stand-in for the game engine's player loop: the life-cycle messages, the frame order, the
// deferred destroys and the copy that Object.Instantiate makes of a tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Engine
    {
        /// <summary>Length of one game step in seconds.</summary>
        public const float StepSeconds = 0.02f;
        public static float time;
        public static int frame;
        /// <summary>Live root objects: the scene.</summary>
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        /// <summary>True while the stand-in builds objects that are not in the scene (assets, prefab copies).</summary>
        internal static bool constructing;
        public static readonly List<string> log = new List<string>();
        /// <summary>Exceptions thrown by message methods; the engine logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();
        /// <summary>Runs between the FixedUpdate pass and the Update pass (the game writes input here).</summary>
        public static Action afterFixedUpdate;
        /// <summary>Runs after the Update pass, before LateUpdate (the HUD update).</summary>
        public static Action afterUpdate;

        public static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear(); pendingDestroy.Clear(); awoken.Clear(); started.Clear();
            time = 0; frame = 0; log.Clear(); errors.Clear();
            afterFixedUpdate = null; afterUpdate = null;
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(Behaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsAbstract);
            return methods[(type, name)] = m;
        }

        internal static void Send(Component c, string message, object arg = null)
        {
            var m = Find(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { errors.Add(e.InnerException); log.Add("exception: " + e.InnerException); }
        }

        /// <summary>Awake (once) then OnEnable for a component of an active live object.</summary>
        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (awoken.Add(b)) Send(b, "Awake");
            if (b && b.enabledValue && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var g in go.Tree(false).ToArray())
                foreach (var c in g.components.ToArray()) if (c && g.activeInHierarchy) Wake(c);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.Tree(true).ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is Behaviour b && b.enabledValue && awoken.Contains(b)) Send(b, "OnDisable");
        }

        internal static IEnumerable<Behaviour> LiveBehaviours() =>
            roots.ToArray().SelectMany(r => r.Tree(false)).SelectMany(g => g.components).OfType<Behaviour>().Where(b => b.enabledValue).ToArray();

        private static void Pass(string message)
        {
            foreach (var b in LiveBehaviours())
                if (b && b.enabledValue && b.gameObject.activeInHierarchy && b.gameObject.isLive) Send(b, message);
        }

        /// <summary>One game step: Start, FixedUpdate, triggers, input, Update, HUD, LateUpdate, destroys.</summary>
        public static void Step()
        {
            foreach (var b in LiveBehaviours())
                if (b && started.Add(b)) Send(b, "Start");
            // Each step runs exactly one FixedUpdate pass before Update. Unity instead runs
            // FixedUpdate zero or more times per frame, depending on the elapsed time.
            Pass("FixedUpdate");
            Physics.Simulate();
            afterFixedUpdate?.Invoke();
            Pass("Update");
            afterUpdate?.Invoke();
            Pass("LateUpdate");
            EndFrame();
            time += StepSeconds;
            frame++;
        }

        public static void EndFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DeferDestroy(Object o) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.isLive && g.activeInHierarchy) Deactivate(g);
                foreach (var x in g.Tree(true).ToArray())
                {
                    foreach (var c in x.components) { if (c is Behaviour b && awoken.Contains(b)) Send(b, "OnDestroy"); c.destroyed = true; }
                    x.destroyed = true;
                }
                var p = g.transform.parentValue;
                if (p != null) p.children.Remove(g.transform); else roots.Remove(g);
            }
            else if (o is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject. Unity refuses to
                // destroy a Transform component, logs an error and leaves the object in place.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.enabledValue && c.gameObject.isLive && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
                if (c is Behaviour b2 && awoken.Contains(b2)) Send(b2, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
    }

    /// <summary>The copy that Object.Instantiate makes.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool live)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            bool was = Engine.constructing;
            Engine.constructing = true;
            GameObject copy;
            try { copy = CopyTree(source, map); }
            finally { Engine.constructing = was; }
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            copy.liveRoot = false;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (parent == null && live)
            {
                copy.liveRoot = true;
                Engine.roots.Add(copy);
                if (copy.activeInHierarchy) Engine.Activate(copy);
            }
            else if (parent != null && copy.isLive && copy.activeInHierarchy) Engine.Activate(copy);
            return map[original];
        }

        /// <summary>A copy that stays out of the scene (a prefab), as PrefabAPI.InstantiateClone makes.</summary>
        internal static GameObject ClonePrefab(GameObject source, string name)
        {
            var copy = (GameObject)Instantiate(source, null, null, null, false);
            copy.name = name;
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, false)
            { layer = source.layer, tag = source.tag };
            copy.activeSelfValue = source.activeSelfValue;
            var st = source.transform; var ct = copy.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            if (st is RectTransform sr) ((RectTransform)ct).sizeDelta = sr.sizeDelta;
            map[source] = copy; map[st] = ct;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = copy;
                if (c is Behaviour b) ((Behaviour)n).enabledValue = b.enabledValue;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (var child in st.children)
            {
                if (child.destroyed) continue;
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = ct;
                ct.children.Add(cc.transform);
            }
            return copy;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) yield return f;
                }
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        internal static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(CopyValue(x, map));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (type.IsValueType)
            {
                object boxed = v;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(boxed, CopyValue(f.GetValue(boxed), map));
                return boxed;
            }
            if (type.IsSerializable && !(v is Delegate) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var n = Activator.CreateInstance(type, true);
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }

        /// <summary>Gives a memberwise copy its own arrays, lists and serializable members.</summary>
        internal static void CopyFieldsDeep(object copy)
        {
            foreach (var f in copy.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var v = f.GetValue(copy);
                if (v is Object || v is string || v is Delegate || v == null) continue;
                if (v is IDictionary d) { f.SetValue(copy, Activator.CreateInstance(v.GetType(), d)); continue; }
                f.SetValue(copy, CopyValue(v, null));
            }
        }
    }
}

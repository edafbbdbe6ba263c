// Stand-in for the game engine (UnityEngine): objects, the Transform tree, components and their
// life cycle. Instantiate copies whole trees; the frame loop itself is Host.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Host;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        private string _name = "";
        internal bool destroyed;
        private static int nextId = 1;
        private readonly int id = nextId++;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (!(obj is null)) Engine.DeferDestroy(obj); }
        /// <summary>
        /// The delay t is ignored, so the object takes the same deferred path as Destroy(obj).
        /// Unity instead destroys it once t seconds have passed.
        /// </summary>
        public static void Destroy(Object obj, float t) => Destroy(obj);
        public static void DestroyImmediate(Object obj) { if (!(obj is null)) Engine.DestroyNow(obj); }

        /// <summary>A copy of an asset that is not part of a tree (materials, defs).</summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            Cloner.CopyFieldsDeep(copy);
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, null, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, null, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, position, rotation, true);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type t) => (ScriptableObject)Activator.CreateInstance(t, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        /// <summary>Only read on a root: whether this tree is in the running game (not a prefab).</summary>
        internal bool liveRoot;
        public Transform transform { get; internal set; }
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, !Engine.constructing) { }
        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (var t in types) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool live)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            liveRoot = live;
            if (live) Engine.roots.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        /// <summary>Active along the whole parent chain (prefabs included).</summary>
        public bool activeInHierarchy => activeSelfValue && (transform.parentValue == null || transform.parentValue.go.activeInHierarchy);
        internal bool isLive => !destroyed && transform.root.go.liveRoot;
        public GameObject root => transform.root.gameObject;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = isLive && activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = isLive && activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(this);
            else if (wasActive && !nowActive) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (isLive && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeSelfValue) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.go.Tree(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // A search from an inactive object still looks at the object itself and below it.
            IEnumerable<GameObject> tree = !includeInactive && !activeSelfValue ? new[] { this }.Concat(transform.children.SelectMany(c => c.go.Tree(false))) : Tree(includeInactive);
            return tree.SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentValue)
            {
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>()
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parentValue) list.AddRange(t.go.GetComponents<T>());
            return list.ToArray();
        }
        /// <summary>
        /// A name containing '/' is compared whole against each object's name here, while Unity's
        /// GameObject.Find treats it as a path through the hierarchy. As in Unity, only objects
        /// active along their whole parent chain can be found, because Tree(false) skips an
        /// inactive object together with everything below it.
        /// </summary>
        public static GameObject Find(string name) => Engine.roots.SelectMany(r => r.Tree(false)).FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (go != null && go.isLive && go.activeInHierarchy)
                {
                    if (value) Engine.Wake(this); else Engine.Send(this, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root always reports index 0 here, and SetAsFirstSibling does nothing on a root. Unity,
        /// by contrast, keeps an order among a scene's root objects, and both calls act on it.
        /// </summary>
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.children.IndexOf(this);
        public void SetAsFirstSibling() { if (parentValue != null) { parentValue.children.Remove(this); parentValue.children.Insert(0, this); } }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.go.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentValue)) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasLive = go.isLive, wasActive = wasLive && go.activeInHierarchy;
            if (parentValue == null) Engine.roots.Remove(go); else parentValue.children.Remove(this);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            else { go.liveRoot = wasLive; if (wasLive) Engine.roots.Add(go); }
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = go.isLive && go.activeInHierarchy;
            if (!wasActive && nowActive) Engine.Activate(go);
            else if (wasActive && !nowActive) Engine.Deactivate(go);
        }
        private static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale
        {
            get { var p = parentValue == null ? Vector3.one : parentValue.lossyScale; return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z); }
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var s = lossyScale;
            return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Engine.log.Add("warning: " + message);
        public static void LogError(object message) => Engine.log.Add("error: " + message);
    }

    public static class Time
    {
        /// <summary>One game step (Host.Engine.StepSeconds).</summary>
        public static float fixedDeltaTime => Engine.StepSeconds;
        /// <summary>
        /// Always equals the fixed step whatever timeScale holds, unlike Unity, where deltaTime is
        /// scaled by Time.timeScale. In this stub timeScale is a plain field that nothing here
        /// reads.
        /// </summary>
        public static float deltaTime => Engine.StepSeconds;
        public static float time => Engine.time;
        public static float timeScale = 1f;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }
}

// Stand-in for Unity's object model (UnityEngine.CoreModule): objects, game objects, components and
// behaviours with the lifecycle the plug-in relies on. Frames are run by EngineDriver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;
        public string name { get; set; }

        internal bool IsAlive => !_destroyed;

        // Unity compares a destroyed object equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var c in go.Components.ToList()) Destroy(c);
                    foreach (var child in go.transform.Children.ToList()) Destroy(child.gameObject);
                    go.transform.SetParent(null, false);
                    EngineDriver.GameObjects.Remove(go);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        // Unlike Unity, OnDisable is not sent before OnDestroy.
                        mb.Invoke("OnDestroy");
                    }
                    c.gameObject?.Components.Remove(c);
                    break;
            }
            // The object counts as null at once, and its components and children are removed at
            // once; Unity only marks it here and finishes destroying it at the end of the frame.
            obj._destroyed = true;
        }

        /// <summary>
        /// Does nothing here; Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Find<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Find<T>(false).ToArray();

        private static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in EngineDriver.GameObjects.ToList())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.Components.ToList())
                {
                    if (!(c is T t)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    yield return t;
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { Owner = this };
            Components.Add(transform);
            EngineDriver.GameObjects.Add(this);
        }

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag: unlike Unity, no OnEnable, OnDisable or deferred Awake runs on the
        /// behaviours below.
        /// </summary>
        public void SetActive(bool value) => _activeSelf = value;

        // Unity runs Awake (and OnEnable) as soon as the component is added to an active object.
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = this;
            Components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy)
            {
                mb.Invoke("Awake");
                mb.Invoke("OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : class => Components.OfType<T>().ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a MeshRenderer is added; Unity also adds a MeshFilter and a collider, so
            // primitives made here are not hit by Physics.RaycastAll.
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject Owner;
        public GameObject gameObject => Owner;
        public Transform transform => Owner?.transform;

        public T GetComponent<T>() where T : class => Owner?.GetComponent<T>();

        public T[] GetComponents<T>() where T : class => Owner?.GetComponents<T>() ?? new T[0];
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;

        public Transform parent => _parent;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

        // Parents only translate here; rotation and scale of parents are not modelled.
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _localPosition;
            set => _localPosition = _parent == null ? value : value - _parent.position;
        }

        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Coroutines.Add(co);
            // Unity runs a new coroutine up to its first yield at once.
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines()
        {
            foreach (var co in Coroutines.ToList()) co.Stop();
            Coroutines.Clear();
        }

        // Calls a Unity message (Awake, Update, OnGUI ...) if the behaviour declares it; an exception is logged, as Unity does.
        internal bool Invoke(string message)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var mi))
            {
                for (var t = GetType(); t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = mi;
            }
            if (mi == null) return false;
            FrameSynchronizationContext.Install();
            try { mi.Invoke(this, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public enum LightType { Spot, Directional, Point, Area }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
    }
}

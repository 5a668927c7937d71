// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and ScriptableObject. Plain objects in one scene, no rendering; the
// messages Awake, Start and OnDestroy are called by name, as Unity calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        [SerializeField, Newtonsoft.Json.JsonProperty("name")] internal string objectName;
        internal bool destroyed;

        // A component's name is its GameObject's.
        public string name { get => (this as Component)?.gameObject.objectName ?? objectName; set => objectName = value; }
        internal static readonly List<GameObject> scene = new List<GameObject>();

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
            => Clone(original, parent, position, rotation);

        /// <summary>
        /// Only each GameObject's own active flag is checked, so a component under an inactive
        /// parent is still found. Unity skips objects that are inactive in the hierarchy.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
            => scene.Where(g => g.active).SelectMany(g => g.components).Where(type.IsInstanceOfType).Cast<Object>().ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        /// <summary>
        /// Destruction happens at once here, OnDestroy included, while Unity waits until the end of
        /// the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            if (obj is Component c && c is not Transform)
            {
                c.Destroyed();
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject g = obj as GameObject ?? ((Component)obj).gameObject;
            foreach (Transform child in g.transform) Destroy(child.gameObject);
            foreach (Component component in g.components.ToList()) component.Destroyed();
            g.destroyed = true;
            scene.Remove(g);
            g.transform.SetParent(null);
        }

        // HOST: what loading a new scene does: every scene object not kept is destroyed.
        internal static void DestroyScene()
        {
            foreach (GameObject g in scene.Where(g => g.transform.parent is null && !g.kept).ToList()) Destroy(g);
        }

        internal static void Send(Component target, string message)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                // Only parameterless methods match. An Awake or Start that returns IEnumerator is
                // invoked, but its body never runs because the enumerator is thrown away, whereas
                // Unity runs such a Start as a coroutine.
                MethodInfo method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(target, null); }
                catch (TargetInvocationException e) { Console.Error.WriteLine($"{target.GetType().Name}.{message}: {e.InnerException}"); }
                return;
            }
        }

        // The fields Unity serializes: public ones and [SerializeField] private ones, base types' too.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject root = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            GameObject copy = CopyTree(root, map, made);
            foreach (var pair in map)
                if (pair.Key is Component from)
                    foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(pair.Value, CopyValue(f.GetValue(from), map));
            copy.transform.SetParent(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            // Awake and then Start run at once on every copied component, inactive GameObjects
            // included. Unity skips Awake for inactive objects and calls Start later, before the
            // first Update.
            foreach (GameObject g in made) { g.live = true; scene.Add(g); }
            foreach (Component c in made.SelectMany(g => g.components).ToList()) Send(c, "Awake");
            foreach (Component c in made.SelectMany(g => g.components).ToList()) Send(c, "Start");
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject from, Dictionary<object, object> map, List<GameObject> made)
        {
            // The copy keeps the original's name, where Unity appends "(Clone)" to the root.
            var to = new GameObject(from.name, asset: true) { layer = from.layer, active = from.active };
            map[from] = to;
            map[from.transform] = to.transform;
            foreach (Component c in from.components.Skip(1))
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.gameObject = to;
                to.components.Add(k);
                map[c] = k;
            }
            made.Add(to);
            foreach (Transform child in from.transform) CopyTree(child.gameObject, map, made);
            return to;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string: return value;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(CopyValue(item, map));
                    return list;
            }
            Type type = value.GetType();
            if (!type.IsClass || !type.IsDefined(typeof(SerializableAttribute))) return value;
            object copy = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        [SerializeField] internal List<Component> components = new List<Component>();
        [SerializeField] internal List<GameObject> children;
        [SerializeField] internal bool active = true;
        public int layer;
        internal bool live;
        internal bool kept;

        public GameObject() : this("GameObject") { }

        public GameObject(string name, bool asset = false)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (AssetBundle.loading) AssetBundle.loaded.Add(this);
            if (asset || AssetBundle.loading) return;
            live = true;
            scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Only Awake runs here, and it runs on an inactive GameObject too. Unity holds Awake
            // back for inactive objects and calls Start later.
            if (live) Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!active && !includeInactive) return [];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
                if (t.gameObject.TryGetComponent(out T found)) return found;
            return default;
        }

        internal virtual void Destroyed()
        {
            Send(this, "OnDestroy");
            destroyed = true;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        CancellationTokenSource destroySource;

        public CancellationToken destroyCancellationToken => (destroySource ??= new CancellationTokenSource()).Token;

        public Coroutine StartCoroutine(IEnumerator routine) => Time.Run(this, routine);

        internal override void Destroyed()
        {
            base.Destroyed();
            destroySource?.Cancel();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// This is a plain field, so moving a parent does not move its children, unlike Unity,
        /// where position is the world position derived through the hierarchy.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Vector3 up = Vector3.up;
        [SerializeField] internal Transform parentTransform;
        [SerializeField] internal List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public void Rotate(Vector3 eulers, Space relativeTo) => rotation.eulerAngles += eulers;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}

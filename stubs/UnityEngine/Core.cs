// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject), its attributes and Debug. Fake-null after Destroy, "name (Type)" names,
// Instantiate copying the hierarchy and remapping references, lifecycle messages through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        internal bool isDestroyed;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed;
            bool bNull = b is null || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.isDestroyed;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            // Only GameObjects and components can be copied here: a ScriptableObject or any other
            // original throws this exception, while Unity instantiates any Object.
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject clone = Cloner.Clone(source, position, rotation);
            if (original is Component comp)
                return (T)(Object)clone.components[source.components.IndexOf(comp)];
            return (T)(Object)clone;
        }

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        /// <summary>
        /// The delay t is ignored and the object is queued just as by Destroy(obj), whereas Unity
        /// waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the object; Unity's CreateInstance also calls the new instance's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && !isDestroyed && gameObject.activeInHierarchy)
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledFlag && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal bool persistent;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.creatingAssets;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = (Transform)AddComponent(rect ? typeof(RectTransform) : typeof(Transform));
            Engine.Register(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.OnAdded(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            for (int i = 0; i < transform.childCount; i++)
            {
                T found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            Engine.ActivationChanged(this, was);
        }

        /// <summary>
        /// A tag that is not defined simply gives null here, whereas Unity throws for an undefined
        /// tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjects())
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    // The console: every line goes to logHandler (the host prints it as it happens).
    public static class Debug
    {
        public static Action<string> logHandler = Console.WriteLine;

        public static void Log(object message) => logHandler(message == null ? "Null" : message.ToString());
        /// <summary>
        /// The level is folded into the text as a prefix, whereas Unity keeps the message as it is
        /// and passes a log type. LogException below prints only the exception type, message and
        /// top frame, not Unity's full stack trace.
        /// </summary>
        public static void LogWarning(object message) => logHandler("Warning: " + message);
        public static void LogError(object message) => logHandler("Error: " + message);

        public static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var frame = new System.Diagnostics.StackTrace(e).GetFrame(0);
            MethodBase m = frame?.GetMethod();
            string at = m == null ? "" : " (at " + m.DeclaringType?.Name + "." + m.Name + ")";
            logHandler(e.GetType().Name + ": " + e.Message + at);
        }
    }

    // Instantiate: copies the hierarchy, its components and their serialized fields; references that
    // point inside the copied hierarchy are remapped to the copies.
    static class Cloner
    {
        public static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            Engine.BeginBuild();
            GameObject root;
            bool assets = Engine.creatingAssets;
            Engine.creatingAssets = false;
            try
            {
                root = CopyObject(source, null, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                root.transform.localPosition = position;
                root.transform.localRotation = rotation;
            }
            finally
            {
                Engine.creatingAssets = assets;
            }
            Engine.EndBuild();
            return root;
        }

        static GameObject CopyObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            bool rect = source.transform is RectTransform;
            var copy = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));
            if (parent != null) copy.transform.AttachRaw(parent);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component cc;
                if (c is Behaviour b)
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.gameObject = copy;
                    cc.name = copy.name;
                    ((Behaviour)cc).enabledFlag = b.enabledFlag;
                    copy.components.Add(cc);
                    if (cc is MonoBehaviour mb) Engine.OnAdded(mb);
                }
                else cc = copy.AddComponent(c.GetType());
                map[c] = cc;
                pairs.Add((c, cc));
            }
            for (int i = 0; i < source.transform.childCount; i++)
                CopyObject(source.transform.GetChild(i).gameObject, copy.transform, map, pairs);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    // UnityEvent fields are skipped, so a clone keeps the events its own
                    // construction created, without the original's persistent listeners, which
                    // Unity copies on Instantiate.
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.Name == "parentRef" || f.Name == "children") continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in l) list.Add(Remap(e, map));
                    return list;
                // Any other reference, such as a [Serializable] class instance or a Dictionary, is
                // assigned as it is, so the original and the clone share it. Unity copies
                // serializable classes by value and leaves unserialized types at the clone's
                // initial value.
                default:
                    return value;
            }
        }
    }
}

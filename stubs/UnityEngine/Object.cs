// Stand-in for the Unity engine's object model: objects, game objects, components, behaviours,
// transforms and the frame loop that drives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_live = new List<Object>();
        internal bool _destroyed;

        public string name;

        public Object()
        {
            s_live.Add(this);
        }

        /// <summary>
        /// Destroys at once. A GameObject takes its children and components with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity instead marks the object and tears it down at the end of the frame. Here
            // OnDestroy runs, and the object reads as null, before Destroy returns.
            if (obj == null) return;
            obj.OnDestroyed();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is only one scene in the stand-in, so nothing is unloaded.
        }

        internal virtual void OnDestroyed()
        {
            _destroyed = true;
            s_live.Remove(this);
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            }
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Every primitive gets a BoxCollider and a bare Renderer here. Unity adds a MeshFilter
            // and a MeshRenderer and picks the collider by shape, such as a SphereCollider for a
            // sphere.
            go.AddComponent<BoxCollider>();
            go.AddComponent<Renderer>();
            return go;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Only Awake is sent. Unlike Unity, no OnEnable follows, and Start is never called
            // before the first Update.
            if (c is MonoBehaviour mb && activeInHierarchy) mb.RunAwake();
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            _components.Add(c);
        }

        internal void RemoveComponent(Component c)
        {
            _components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)_components.FirstOrDefault(c => c is T && c);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            // Inactive children are searched too. Unity's GetComponentInChildren skips inactive
            // objects unless includeInactive is passed.
            for (int i = 0; i < transform.childCount; i++)
            {
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            _activeSelf = value;
            // Unity would also send OnEnable or OnDisable to the behaviours. Here deactivating
            // sends nothing, and activating only awakes behaviours not yet awoken.
            if (activeInHierarchy) AwakeAll();
        }

        /// <summary>
        /// Runs Awake on each behaviour of this object and its active children not yet awoken.
        /// </summary>
        private void AwakeAll()
        {
            foreach (var mb in _components.OfType<MonoBehaviour>().ToList()) mb.RunAwake();
            foreach (Transform child in transform.Children())
            {
                if (child.gameObject.activeSelf) child.gameObject.AwakeAll();
            }
        }

        internal override void OnDestroyed()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.Children()) child.gameObject.OnDestroyed();
            foreach (Component c in _components.ToList()) c.OnDestroyed();
            transform.SetParent(null);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        internal override void OnDestroyed()
        {
            if (_destroyed) return;
            base.OnDestroyed();
            gameObject.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it sends no OnEnable or OnDisable, as Unity's enabled property
        /// does. IsRunning still reads it every frame.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private bool _awoken;

        public MonoBehaviour()
        {
            s_behaviours.Add(this);
        }

        internal void RunAwake()
        {
            if (_awoken) return;
            _awoken = true;
            Send("Awake");
        }

        /// <summary>
        /// Calls the named message method, private or inherited, if this type has one.
        /// </summary>
        internal void Send(string message)
        {
            Type type = GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        internal bool IsRunning => !_destroyed && _awoken && enabled && gameObject.activeInHierarchy;

        internal override void OnDestroyed()
        {
            if (_destroyed) return;
            // OnDestroy runs only for behaviours that were awoken.
            if (_awoken) Send("OnDestroy");
            s_behaviours.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        /// <summary>
        /// A plain world-space field with no localPosition. Unlike Unity, moving or rotating a
        /// parent leaves its children where they are.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        internal List<Transform> Children()
        {
            return _children.ToList();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// Positions are kept in world space, so worldPositionStays changes nothing here.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent._children.Add(this);
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.s_live.OfType<T>().ToArray();
        }
    }

    /// <summary>
    /// Stand-in only: the engine's frame loop, driven by the start and the tests.
    /// </summary>
    public static class EngineLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Run("Update");
            Run("LateUpdate");
            GUI.labels.Clear();
            // Sent once per frame here. Unity calls OnGUI several times per frame: once for layout
            // and again for each input or repaint event.
            Run("OnGUI");
            Time.time += deltaTime;
            Input.EndFrame();
        }

        private static void Run(string message)
        {
            foreach (MonoBehaviour mb in MonoBehaviour.s_behaviours.ToList())
            {
                if (mb.IsRunning) mb.Send(message);
            }
        }

        /// <summary>
        /// Destroys every object and resets the engine's static state.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in Object.s_live.OfType<GameObject>().ToList())
            {
                if (go.transform.parent == null) Object.Destroy(go);
            }
            foreach (Object o in Object.s_live.ToList()) Object.Destroy(o);
            Input.Reset();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
            GUI.labels.Clear();
        }
    }
}

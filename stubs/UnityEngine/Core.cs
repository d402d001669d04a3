// Unity engine stand-in: Object, GameObject, Component, MonoBehaviour, Transform and the scripting attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public override string ToString() => name ?? GetType().Name;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => base.GetHashCode();

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static Object Instantiate(Object original) => Clone(original);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

        static Object Clone(Object original)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return go.CloneTree(null);
                case Component c:
                    var copy = c.gameObject.CloneTree(null);
                    return copy.GetComponent(c.GetType());
                default:
                    var clone = (Object)original.MemberwiseClone();
                    clone.name = original.name + "(Clone)";
                    return clone;
            }
        }

        /// <summary>
        /// This destroys at once: components leave the object, and OnDestroy runs before the call
        /// returns. Unity's Destroy waits until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Component c: c.DestroyComponent(); break;
                default: obj.destroyed = true; break;
            }
        }

        /// <summary>
        /// Empty here, so this call has no effect; in Unity it keeps the object alive when a new
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in GameObject.all.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed && (!(c is Behaviour b) || b.enabled))
                        return c;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            Attach(new Transform());
        }

        public GameObject gameObject => this;

        public Transform transform { get; private set; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Only Awake runs on activation, and deactivation only stops coroutines. Unity's
            // SetActive also calls OnEnable and OnDisable on the object's scripts.
            if (value) Player.AwakeTree(this);
            else Player.StopCoroutinesOfTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.CopyFrom(transform);
                components.Remove(transform);
                transform.destroyed = true;
                Attach(rect);
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Player.Awake(mb);
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is Transform t)
            {
                var old = transform;
                transform = t;
                if (old != null)
                    foreach (var child in old.children.ToList()) child.SetParent(t, false);
            }
            if (c is MonoBehaviour mb) Player.Register(mb);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(components.Where(c => !c.destroyed).OfType<T>());
        }

        /// <summary>
        /// A method name that no script has is skipped without a message. Unity's overload defaults
        /// to RequireReceiver and logs an error when nothing receives the message.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value)
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    Player.Invoke(c, methodName, value);
        }

        internal GameObject CloneTree(Transform parent)
        {
            // Copies get fresh components of the same types, so their fields are defaults. Only
            // the Transform scale and RectTransform values carry over, while Unity's Instantiate
            // copies every serialized field value.
            var copy = new GameObject(name + "(Clone)") { active = active };
            if (transform is RectTransform) copy.AddComponent<RectTransform>();
            copy.transform.CopyFrom(transform);
            foreach (var c in components)
                if (!(c is Transform) && !c.destroyed && copy.GetComponent(c.GetType()) == null)
                    copy.AddComponent(c.GetType());
            foreach (var child in transform.children.ToList())
                child.gameObject.CloneTree(copy.transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var c in components.ToList()) c.DestroyComponent();
            transform.SetParent(null);
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);

        public void SendMessageUpwards(string methodName, object value) => gameObject.SendMessageUpwards(methodName, value);

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) Player.DestroyBehaviour(mb);
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled calls no OnEnable or OnDisable here, and neither does AddComponent.
        /// Unity calls them.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            var routine = Player.Invoke(this, methodName, null) as IEnumerator;
            if (routine == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return Player.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Player.StopCoroutines(c => c == routine);

        public void StopCoroutine(string methodName) => Player.StopCoroutines(c => c.owner == this && c.methodName == methodName);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is ignored and localScale stays as it was. Unity adjusts the local
        /// values so the world pose is kept when this is true.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (p != null && gameObject.activeInHierarchy) Player.AwakeTree(gameObject);
        }

        internal virtual void CopyFrom(Transform other) => localScale = other.localScale;

        internal T GetComponentInChildren<T>()
        {
            if (!gameObject.activeInHierarchy) return default;
            var own = gameObject.GetComponent<T>();
            if (own != null) return own;
            foreach (var child in children)
            {
                var found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// There are no anchors here, so the width and height are sizeDelta. Unity agrees only when
        /// both anchors coincide, as with the defaults: 100x100 at pivot 0.5 gives (-50, -50, 100,
        /// 100).
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                pivot = r.pivot;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Player.Invoke(so, "Awake", null);
            Player.Invoke(so, "OnEnable", null);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("") { }

        public TextAsset(string text) => data = System.Text.Encoding.UTF8.GetBytes(text ?? "");

        internal TextAsset(byte[] bytes) => data = bytes;

        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes => data;

        public override string ToString() => text;
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waitUntil;
        internal int steppedFrame = -1;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else onCompleted += value;
            }
            remove => onCompleted -= value;
        }

        /// <summary>Marks the operation done and runs the completed callbacks (call on the frame loop).</summary>
        internal void SetDone()
        {
            progress = 1f;
            isDone = true;
            var cb = onCompleted;
            onCompleted = null;
            cb?.Invoke(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;

        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) => m_Type2 = requiredComponent3;
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;

        public RuntimeInitializeLoadType loadType { get; set; }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Present so that `using UnityEngine.Rendering;` resolves.</summary>
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}

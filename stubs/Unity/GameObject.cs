// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: object tree, lifecycle by method name, coroutines (engine not rebuilt; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Comps = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true, m_Asset, m_Dying;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            m_Transform = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Comps.Add(m_Transform);
            s_All.Add(this);
            foreach (Type t in components ?? Type.EmptyTypes)
                AddComponent(t);
        }

        internal GameObject(string name, bool bare)
        {
            m_Name = name;
            s_All.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        // A registered prefab hierarchy is an asset: no lifecycle calls, not found by FindObjectsOfType.
        internal bool IsAsset
        {
            get
            {
                Transform t = m_Transform;
                while ((object)t.m_Parent != null)
                    t = t.m_Parent;
                return t.m_GameObject.m_Asset;
            }
        }

        internal bool Live => !m_Destroyed && activeInHierarchy && !IsAsset;

        public void SetActive(bool value)
        {
            // In this stub, a destroyed object is silently left as it is. Unity throws a
            // MissingReferenceException when SetActive is called on a destroyed GameObject.
            if (m_Active == value || m_Destroyed)
                return;
            bool before = Live;
            m_Active = value;
            Transition(before);
        }

        internal void Transition(bool before)
        {
            bool after = Live;
            if (!before && after)
                Activate();
            else if (before && !after)
                Deactivate();
        }

        internal void Activate()
        {
            foreach (Component c in m_Comps.ToArray())
            {
                if (!Live)
                    return;
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    mb.AwakeAndEnable();
            }
            foreach (Transform t in m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_Active && Live)
                    t.m_GameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Component c in m_Comps.ToArray())
                if (c is MonoBehaviour mb)
                    mb.Disable(true);
            foreach (Transform t in m_Transform.m_Children.ToArray())
                if (t.m_GameObject.m_Active)
                    t.m_GameObject.Deactivate();
        }

        internal void DestroyTree()
        {
            if (m_Dying)
                return;
            m_Dying = true;
            if (Live)
                Deactivate();
            CallOnDestroy();
            m_Transform.Detach();
            MarkDestroyed();
        }

        private void CallOnDestroy()
        {
            foreach (Component c in m_Comps.ToArray())
                if (c is MonoBehaviour mb)
                    mb.Kill();
            foreach (Transform t in m_Transform.m_Children.ToArray())
                t.m_GameObject.CallOnDestroy();
        }

        internal void MarkDestroyed()
        {
            m_Destroyed = m_Dying = true;
            foreach (Component c in m_Comps)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb)
                    Player.Forget(mb);
            }
            foreach (Transform t in m_Transform.m_Children)
                t.m_GameObject.MarkDestroyed();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Comps)
                if (c is T t)
                    return t;
            return default;
        }

        public Component GetComponent(Type type) => m_Comps.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Comps.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default;
            T found = GetComponent<T>();
            foreach (Transform t in m_Transform.m_Children)
            {
                if (found != null)
                    break;
                found = t.m_GameObject.GetComponentInChildren<T>(includeInactive);
            }
            return found;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Built by its parameterless constructor, then serialized fields made non-null as a scene holds them.
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) && !(m_Transform is RectTransform) ? m_Transform.ToRect() : m_Transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null)
                    AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Comps.Add(c);
            foreach (FieldInfo f in Ser.Fields(type))
                f.SetValue(c, Ser.Copy(f.GetValue(c), f.FieldType, null, 0));
            c.OnAdded();
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.s_All.Add(mb);
                if (Live)
                    mb.AwakeAndEnable();
            }
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;

        internal override string GetName() => m_GameObject?.m_Name ?? m_Name;
        internal override void SetName(string value) => m_GameObject.m_Name = value ?? "";

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        // Called after AddComponent attached it (not for clones, which copy their fields instead).
        internal virtual void OnAdded() { }

        internal void DestroyComponent()
        {
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'.");
                return;
            }
            if (this is MonoBehaviour mb)
            {
                mb.Disable(true);
                mb.Kill();
                Player.Forget(mb);
            }
            m_GameObject.m_Comps.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !m_Destroyed && m_GameObject.Live)
                {
                    if (value)
                        mb.AwakeAndEnable();
                    else
                        mb.Disable(false);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject.Live;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal bool m_Awoken, m_OnEnabled, m_Started, m_Dead;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (m_Destroyed || !m_GameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Player.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, this))
                routine.m_Done = true;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Player.s_Invokes.Add(new Player.Invoker { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });

        internal void AwakeAndEnable()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Call(this, "Awake");
            }
            if (enabled && !m_OnEnabled && !m_Destroyed && m_GameObject.Live)
            {
                m_OnEnabled = true;
                Call(this, "OnEnable");
            }
        }

        internal void Disable(bool stopCoroutines)
        {
            if (m_OnEnabled)
            {
                m_OnEnabled = false;
                Call(this, "OnDisable");
            }
            if (stopCoroutines)
                Player.StopCoroutines(this);
        }

        internal void Kill()
        {
            if (m_Dead)
                return;
            m_Dead = true;
            if (m_Awoken)
                Call(this, "OnDestroy");
        }

        // The most derived method of that name (any access) with the given parameters, as Unity finds messages.
        internal static MethodInfo Find(Type type, string name, Type arg = null)
        {
            lock (s_Methods)
            {
                var key = (type, name, arg == null ? 0 : 1);
                if (s_Methods.TryGetValue(key, out MethodInfo m))
                    return m;
                Type[] args = arg == null ? Type.EmptyTypes : new[] { arg };
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                return s_Methods[key] = m;
            }
        }

        // Exceptions are printed, as in Unity's console, and do not stop the loop.
        internal static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Find(mb.GetType(), name, arg?.GetType());
            if (m == null)
                return null;
            try
            {
                return m.Invoke(mb, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}

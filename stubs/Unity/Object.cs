// Stand-in for Unity's UnityEngine.Object (lifetime, Instantiate, serialized-field copy) and its attributes (engine not rebuilt; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        internal int m_Id = Interlocked.Increment(ref s_NextId);
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";


        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.m_Destroyed, bn = (object)b == null || b.m_Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object o) => o is Object x ? this == x : o == null && this == null;
        public override int GetHashCode() => m_Id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Components and GameObjects go at the end of the frame (or after t seconds).
        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null)
                Player.s_Destroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.m_Destroyed)
                return;
            if (o is GameObject g)
                g.DestroyTree();
            else if (o is Component c)
                c.DestroyComponent();
            else
                o.m_Destroyed = true;
        }

        /// <summary>
        /// The body is empty, unlike Unity, which moves the root object into a scene that survives
        /// scene loads. Nothing marks the object here, so Player.Reset destroys it along with the
        /// other scene roots.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject g in GameObject.s_All)
            {
                if (g.m_Destroyed || g.IsAsset || !(includeInactive || g.activeInHierarchy))
                    continue;
                if (g is T t)
                    found.Add(t);
                foreach (Component c in g.m_Comps)
                    if (c is T ct)
                        found.Add(ct);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        /// <summary>
        /// The rotation argument is ignored, whereas Unity applies it to the clone's root.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position);

        private static T Clone<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            if ((Object)original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)src == null)
            {
                // MemberwiseClone is shallow. Lists, arrays and other reference fields stay shared
                // with the original, and non-serialized fields are copied too. Unity rebuilds such
                // an object through its serializer, so it gets independent copies of serialized
                // fields only.
                var copy = (Object)original.MemberwiseClone();
                copy.m_Id = Interlocked.Increment(ref s_NextId);
                copy.m_Name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>();
            GameObject root = CloneTree(src, map);
            foreach (var pair in map)
                if (pair.Key is Component from)
                    Ser.CopyFields(from, pair.Value, map);
            root.m_Name = src.name + "(Clone)";
            if ((object)parent != null)
                root.m_Transform.Attach(parent);
            if (position.HasValue)
                root.m_Transform.position = position.Value;
            if (root.Live)
                root.Activate();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.m_Name, true) { m_Active = src.m_Active };
            map[src] = g;
            foreach (Component c in src.m_Comps)
            {
                if (c.m_Destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = g;
                g.m_Comps.Add(copy);
                map[c] = copy;
                if (copy is Transform t)
                    g.m_Transform = t;
                else if (copy is MonoBehaviour mb)
                    MonoBehaviour.s_All.Add(mb);
            }
            foreach (Transform child in src.m_Transform.m_Children)
                CloneTree(child.gameObject, map).m_Transform.Attach(g.m_Transform);
            return g;
        }
    }

    // Unity's serializer rules: which fields a scene or prefab keeps, and how they are copied.
    internal static class Ser
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_Ok = new Dictionary<Type, bool>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] found))
                    return found;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Ok(f.FieldType))
                            list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool Ok(Type t)
        {
            if (s_Ok.TryGetValue(t, out bool ok))
                return ok;
            s_Ok[t] = false;
            // Fields typed object pass this check here and are copied by reference. Unity's
            // serializer skips fields of type object.
            if (t == typeof(string) || t == typeof(object) || t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t))
                ok = true;
            else if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                ok = (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && Ok(e);
            }
            else
                ok = t.IsSerializable && !t.IsAbstract && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
            return s_Ok[t] = ok;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(to.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, 0));
        }

        // Strings never null, lists/arrays/[Serializable] classes never null and never shared; Object references remapped.
        internal static object Copy(object v, Type t, Dictionary<object, object> map, int depth)
        {
            if (t == typeof(string))
                return v ?? "";
            if (v is Object o)
                return map != null && map.TryGetValue(o, out object m) ? m : o;
            if (t == typeof(object) || typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum)
                return v;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
                return v;
            if (depth > 7)
                return t.IsValueType ? v : null;
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                if (v is IList src)
                    foreach (object item in src)
                        items.Add(Copy(item, e, map, depth + 1));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        a.SetValue(items[i], i);
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            object r;
            try
            {
                r = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return v;
            }
            foreach (FieldInfo f in Fields(t))
                f.SetValue(r, Copy(f.GetValue(v ?? r), f.FieldType, map, depth + 1));
            return r;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// This derives straight from Attribute, whereas Unity's HeaderAttribute derives from
    /// PropertyAttribute, so code looking for PropertyAttribute will not find it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one required type is held here. Unity's attribute also has m_Type1 and m_Type2,
        /// with two- and three-type constructors.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

        public string oldName { get; }
    }
}

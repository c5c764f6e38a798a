// Stand-in for Unity's UnityEngine.Events: UnityEvent with persistent (scene-held) and runtime listeners (engine not rebuilt; see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_Method;
        [SerializeField] internal object m_Argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_Runtime = new List<Delegate>();

        // Stand-in only: what a saved scene holds (target object + method name, optional constant argument).
        public void AddPersistentListener(Object target, string methodName, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_Method = methodName, m_Argument = argument });

        // Drops runtime listeners only, as in Unity.
        public void RemoveAllListeners() => m_Runtime.Clear();

        // Persistent listeners first (by name, via reflection), then runtime ones.
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null)
                    continue;
                object[] values = call.m_Argument != null ? new[] { call.m_Argument } : args;
                MethodInfo m = FindMethod(call.m_Target.GetType(), call.m_Method, values);
                if (m == null)
                {
                    Debug.LogError("Persistent listener " + call.m_Method + " not found on " + call.m_Target);
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                object[] pass = ps.Length == 0 ? null : new[] { Convert(values.Length > 0 ? values[0] : null, ps[0].ParameterType) };
                try
                {
                    m.Invoke(call.m_Target, pass);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object[] values)
        {
            var methods = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
                methods.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1));
            if (values.Length > 0)
            {
                MethodInfo one = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && Fits(values[0], m.GetParameters()[0].ParameterType));
                if (one != null)
                    return one;
            }
            return methods.FirstOrDefault(m => m.GetParameters().Length == 0);
        }

        private static bool Fits(object v, Type t) =>
            v == null ? !t.IsValueType : t.IsInstanceOfType(v) || v is IConvertible && (t.IsPrimitive || t == typeof(string));

        private static object Convert(object v, Type t) =>
            v == null || t.IsInstanceOfType(v) ? v : System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Runtime.Add(call);

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction a in m_Runtime.ToArray())
                a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Runtime.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in m_Runtime.ToArray())
                a(arg0);
        }
    }
}

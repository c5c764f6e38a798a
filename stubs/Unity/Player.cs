// Stand-in for Unity's player loop, Time, Application, Screen, Debug, GUIUtility, coroutines and AsyncOperation (engine not rebuilt; see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // Stand-in only: the engine's frame loop, driven by the example and the tests.
    public static class Player
    {
        internal sealed class Invoker
        {
            public MonoBehaviour owner;
            public string method;
            public float next, rate;
        }

        private sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Player.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == s_Main)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Player.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static readonly Context s_Context = new Context();
        private static Thread s_Main;
        private static double s_Last = -1;
        internal static int s_Frame;
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Invoker> s_Invokes = new List<Invoker>();
        internal static readonly List<(Object obj, float due)> s_Destroys = new List<(Object, float)>();

        // Thread-safe; runs on the main thread in the next frame.
        public static void Post(Action a) => s_Posted.Enqueue(a);

        private static Action s_Pump;

        // A Windows Forms dialog puts its own context on the thread, and an await right after it posts
        // there. Unity's player pumps the thread's window messages; once Windows Forms is loaded, Frame does.
        static Player()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => Pump(e.LoadedAssembly);
            Array.ForEach(AppDomain.CurrentDomain.GetAssemblies(), Pump);
        }

        private static void Pump(System.Reflection.Assembly a)
        {
            if (a.GetName().Name == "System.Windows.Forms")
                s_Pump = (Action)Delegate.CreateDelegate(typeof(Action), a.GetType("System.Windows.Forms.Application").GetMethod("DoEvents", Type.EmptyTypes));
        }

        private static void AdoptThread()
        {
            s_Main = Thread.CurrentThread;
            if (SynchronizationContext.Current != s_Context)
                SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        internal static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void Frame()
        {
            try
            {
                s_Pump?.Invoke();
            }
            catch (Exception)
            {
                s_Pump = null; // no display: no dialog either
            }
            AdoptThread();
            double start = s_Clock.Elapsed.TotalSeconds;
            // deltaTime is not capped, so after a long pause the next frame gets the whole
            // wall-clock gap. Unity clamps deltaTime to Time.maximumDeltaTime, which is a third of
            // a second by default.
            Time.deltaTime = s_Last < 0 ? 0f : (float)(start - s_Last);
            Time.time = (float)start;
            s_Last = start;
            s_Frame++;
            List<Event> events = Input.BeginFrame();

            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out Action a); n--)
                Safe(a);

            foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
            {
                if (mb.m_Started || !mb.isActiveAndEnabled)
                    continue;
                mb.m_Started = true;
                if (MonoBehaviour.Call(mb, "Start") is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }
            // Frame broadcasts only Update and OnGUI. Unlike Unity's loop, it has no FixedUpdate
            // or LateUpdate step.
            Broadcast("Update");
            RunCoroutines(false);
            foreach (Invoker i in s_Invokes.ToArray())
            {
                if (i.owner == null || Time.time < i.next)
                    continue;
                i.next = i.rate > 0 ? Math.Max(i.next + i.rate, Time.time) : float.MaxValue;
                MonoBehaviour.Call(i.owner, i.method);
            }
            s_Invokes.RemoveAll(i => i.owner == null || i.next == float.MaxValue);
            events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                Event.current = e;
                Broadcast("OnGUI");
            }
            Event.current = null;
            DOTween.Step(Time.deltaTime);
            RunCoroutines(true);
            RunDestroys();

            if (Application.targetFrameRate > 0)
            {
                double wait = 1.0 / Application.targetFrameRate - (s_Clock.Elapsed.TotalSeconds - start);
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        // Update and OnGUI: started, enabled behaviours on active objects, in creation order.
        private static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
                if (mb.m_Started && MonoBehaviour.Find(mb.GetType(), method) != null && mb.isActiveAndEnabled)
                    MonoBehaviour.Call(mb, method);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done)
                    continue;
                if (c.m_Owner == null)
                    c.m_Done = true;
                else if (endOfFrame ? c.m_Wait is WaitForEndOfFrame : c.m_Frame != s_Frame && c.Ready)
                    c.Step();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        private static void RunDestroys()
        {
            for (int i = 0; i < s_Destroys.Count; i++)
            {
                if (s_Destroys[i].due > Time.time)
                    continue;
                Object o = s_Destroys[i].obj;
                s_Destroys.RemoveAt(i--);
                Safe(() => Object.DestroyNow(o));
            }
            GameObject.s_All.RemoveAll(g => g.m_Destroyed);
            MonoBehaviour.s_All.RemoveAll(b => b.m_Destroyed);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in s_Coroutines)
                if (ReferenceEquals(c.m_Owner, mb))
                    c.m_Done = true;
        }

        internal static void Forget(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
        }

        // Frames until done() or the timeout; true when done.
        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds)
                    return false;
                Frame();
            }
            return true;
        }

        public static void RunFor(float seconds)
        {
            var watch = Stopwatch.StartNew();
            do
                Frame();
            while (watch.Elapsed.TotalSeconds < seconds);
        }

        // Destroys every scene object and clears registrations, input, tweens and posted work.
        public static void Reset()
        {
            AdoptThread();
            foreach (GameObject g in GameObject.s_All.ToArray())
            {
                if (g.m_Destroyed || (object)g.m_Transform.m_Parent != null)
                    continue;
                if (g.m_Asset)
                    g.MarkDestroyed();
                else
                    Safe(() => Object.DestroyNow(g));
            }
            GameObject.s_All.Clear();
            MonoBehaviour.s_All.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            DOTween.Clear();
            Input.Clear();
            Resources.Clear();
            EventSystem.s_Current = null;
            Event.current = null;
            GUIUtility.systemCopyBuffer = "";
            Application.targetFrameRate = 60;
        }

        // As a player exits: OnApplicationQuit, then every object is destroyed.
        public static void Quit()
        {
            Send("OnApplicationQuit", null);
            Reset();
        }

        public static void SetFocus(bool focus) => Send("OnApplicationFocus", focus);

        private static void Send(string method, object arg)
        {
            AdoptThread();
            foreach (MonoBehaviour mb in MonoBehaviour.s_All.ToArray())
                if (mb.isActiveAndEnabled)
                    MonoBehaviour.Call(mb, method, arg);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        public static bool isEditor => false;
        /// <summary>
        /// This defaults to 60, and Frame sleeps to hold that rate. Unity's default is -1, meaning
        /// the platform's own rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 60;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920x1080 whatever the window or display. Unity reports the current
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Debug
    {
        /// <summary>
        /// Only the message goes to standard output. There is no stack trace and no
        /// Application.logMessageReceived event, unlike Unity.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public class GUIUtility
    {
        /// <summary>
        /// This is an in-memory string, whereas Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Yielded like a nested coroutine: checked at once, then once a frame.
    public sealed class WaitUntil : IEnumerator
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;

        public object Current => null;
        public bool MoveNext() => !m_Predicate();
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_Due;
        internal int m_Frame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                switch (m_Wait)
                {
                    case WaitForSeconds _: return Time.time >= m_Due;
                    case WaitForEndOfFrame _: return false;
                    case Coroutine c: return c.m_Done;
                    case AsyncOperation op: return op.isDone;
                    default: return true;
                }
            }
        }

        // Runs to the next yield; a yielded IEnumerator runs nested, starting at once.
        internal void Step()
        {
            m_Frame = Player.s_Frame;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (m_Done)
                    return;
                if (!moved)
                {
                    m_Stack.Pop();
                    m_Done = m_Stack.Count == 0;
                    continue;
                }
                m_Wait = top.Current;
                if (m_Wait is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (m_Wait is WaitForSeconds w)
                    m_Due = Time.time + w.m_Seconds;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private Action<AsyncOperation> m_Completed;
        private readonly List<Action> m_Continuations = new List<Action>();

        public bool isDone => m_IsDone;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                    value(this);
                else
                    m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        // Callable from any thread: completes on the main thread in the next frame.
        protected void SetDone() => Player.Post(Complete);

        private void Complete()
        {
            if (m_IsDone)
                return;
            m_IsDone = true;
            if (m_Completed != null)
                Player.Safe(() => m_Completed(this));
            foreach (Action a in m_Continuations.ToArray())
                Player.Safe(a);
            m_Continuations.Clear();
        }

        public AsyncOperationAwaiter GetAwaiter() => new AsyncOperationAwaiter(this);

        internal void OnCompleted(Action continuation)
        {
            if (m_IsDone)
                continuation();
            else
                m_Continuations.Add(continuation);
        }
    }

    public readonly struct AsyncOperationAwaiter : INotifyCompletion
    {
        private readonly AsyncOperation m_Op;

        public AsyncOperationAwaiter(AsyncOperation op) => m_Op = op;

        public bool IsCompleted => m_Op.isDone;
        public void OnCompleted(Action continuation) => m_Op.OnCompleted(continuation);
        public void GetResult() { }
    }
}

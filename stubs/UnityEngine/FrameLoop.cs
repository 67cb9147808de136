// Part of the Unity engine stand-in (no Unity type of this name): the frame loop that the host and the tests drive.
// Each frame: Time advances by 1/60 s; Start (first frame of a behaviour), FixedUpdate (per fixedDeltaTime), Update, Invoke,
// coroutines, LateUpdate, OnGUI, WaitForEndOfFrame coroutines, then Destroy and scene loads (SceneManager). The messages are found by
// reflection (any access, inherited) as Unity does; an exception in one is logged through Debug.LogException and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class FrameLoop
    {
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, OnDisable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDestroy, OnApplicationPause, OnApplicationQuit;
        }

        sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
            public bool cancelled;
        }

        sealed class PendingDestroy
        {
            public Object target;
            public double due;
        }

        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();     // awoken, in the scene
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
        static double s_fixedAccumulator;
        const double Epsilon = 1e-6;
        static bool s_quitSent;

        // ---- driving ----

        public static void RunFrame()
        {
            Time.Advance();
            SendStart();

            // Fixed time grows by timeScale/60 each frame whatever the clock shows. With a
            // fixedDeltaTime of 0.02 and timeScale 1, that gives five FixedUpdate steps every six
            // frames, where Unity paces them by the measured frame time.
            s_fixedAccumulator += Time.timeScale / 60.0;
            int fixedSteps = 0;
            // At most ten FixedUpdate steps run in one frame, and the rest stays in the
            // accumulator for later frames, where Unity instead limits the catch-up through
            // Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && s_fixedAccumulator + Epsilon >= Time.fixedDeltaTime && fixedSteps < 10)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.s_fixedTime += Time.fixedDeltaTime;
                fixedSteps++;
                Time.s_inFixedUpdate = true;
                try { Send(m => m.FixedUpdate); }
                finally { Time.s_inFixedUpdate = false; }
            }

            Send(m => m.Update);
            RunInvokes();
            StepCoroutines(false);
            Send(m => m.LateUpdate);
            Send(m => m.OnGUI);
            StepCoroutines(true);

            ProcessDestroys();
            SceneManagement.SceneManager.LoadPending();
            s_behaviours.RemoveAll(b => b.m_destroyed);
            if (Application.s_quitRequested && !s_quitSent) SendApplicationQuit();
        }

        // Runs the frames at a device's pace (a frame each 1/60 s of the clock, so the game's worker threads keep up
        // as they would on a device), stopping early after Application.Quit.
        public static void Run(int frames)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < frames && !Application.s_quitRequested; i++)
            {
                RunFrame();
                int ahead = (int)((i + 1) * 1000.0 / 60.0 - clock.Elapsed.TotalMilliseconds);
                if (ahead > 0) System.Threading.Thread.Sleep(ahead);
            }
        }

        // For tests: every object destroyed (OnDisable/OnDestroy sent), coroutines, invokes and Time cleared, Quit undone.
        // PlayerPrefs are kept.
        public static void Reset()
        {
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            foreach (GameObject root in SceneObjects.Roots()) DestroyNow(root);
            foreach (GameObject go in SceneObjects.Snapshot()) MarkDestroyed(go);
            SceneObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_fixedAccumulator = 0.0;
            s_quitSent = false;
            SceneManagement.SceneManager.Reset();
            Application.s_quitRequested = false;
            Resources.ClearCache();
            Time.Reset();
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in ActiveBehaviours())
            {
                MethodInfo m = MessagesOf(b.GetType()).OnApplicationPause;
                if (m != null) Call(b, m, new object[] { paused });
            }
        }

        public static void SendApplicationQuit()
        {
            s_quitSent = true;
            foreach (Behaviour b in ActiveBehaviours())
            {
                MethodInfo m = MessagesOf(b.GetType()).OnApplicationQuit;
                if (m != null) Call(b, m, null);
            }
        }

        // ---- messages ----

        static Messages MessagesOf(Type type)
        {
            Messages ms;
            if (s_messages.TryGetValue(type, out ms)) return ms;
            ms = new Messages();
            ms.Awake = Find(type, "Awake", 0);
            ms.OnEnable = Find(type, "OnEnable", 0);
            ms.OnDisable = Find(type, "OnDisable", 0);
            ms.Start = Find(type, "Start", 0);
            ms.FixedUpdate = Find(type, "FixedUpdate", 0);
            ms.Update = Find(type, "Update", 0);
            ms.LateUpdate = Find(type, "LateUpdate", 0);
            ms.OnGUI = Find(type, "OnGUI", 0);
            ms.OnDestroy = Find(type, "OnDestroy", 0);
            ms.OnApplicationPause = Find(type, "OnApplicationPause", 1);
            ms.OnApplicationQuit = Find(type, "OnApplicationQuit", 0);
            s_messages[type] = ms;
            return ms;
        }

        // The most derived method of that name and parameter count, of any access, below the engine's own classes.
        static MethodInfo Find(Type type, string name, int parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    if (m.GetParameters().Length == parameters) return m;
                }
            }
            return null;
        }

        static object Call(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // A method by name with no parameter, or with one when a value is given (SendMessage, Invoke).
        internal static object CallByName(MonoBehaviour target, string name, object value)
        {
            MethodInfo zero = null, one = null;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && zero == null) zero = m;
                    if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
            }
            if (value != null && one != null) return Call(target, one, new object[] { value });
            if (zero != null) return Call(target, zero, null);
            if (one != null) return Call(target, one, new object[] { value });
            return null;
        }

        static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (Behaviour b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_gameObject.m_activeCached) list.Add(b);
            return list;
        }

        static void SendStart()
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || !b.m_onEnableCalled || b.m_started) continue;
                b.m_started = true;
                MethodInfo m = MessagesOf(b.GetType()).Start;
                if (m == null) continue;
                IEnumerator routine = Call(b, m, null) as IEnumerator;
                MonoBehaviour mb = b as MonoBehaviour;
                if (routine != null && mb != null) StartCoroutine(mb, routine);
            }
        }

        static void Send(Func<Messages, MethodInfo> which)
        {
            foreach (Behaviour b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || !b.m_onEnableCalled || !b.m_started) continue;
                MethodInfo m = which(MessagesOf(b.GetType()));
                if (m != null) Call(b, m, null);
            }
        }

        // ---- activation ----

        internal static void ComponentAdded(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && c.m_gameObject.m_activeCached) Activate(b);
        }

        static void Activate(Behaviour b)
        {
            GameObject go = b.m_gameObject;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                s_behaviours.Add(b);
                MethodInfo awake = MessagesOf(b.GetType()).Awake;
                if (awake != null) Call(b, awake, null);
            }
            if (b.m_enabled && !b.m_onEnableCalled && !b.m_destroyed && go.m_activeCached)
            {
                b.m_onEnableCalled = true;
                MethodInfo onEnable = MessagesOf(b.GetType()).OnEnable;
                if (onEnable != null) Call(b, onEnable, null);
            }
        }

        static void Deactivate(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null) StopAllCoroutines(mb);
            if (!b.m_onEnableCalled) return;
            b.m_onEnableCalled = false;
            MethodInfo onDisable = MessagesOf(b.GetType()).OnDisable;
            if (onDisable != null) Call(b, onDisable, null);
        }

        // After SetActive or SetParent: Awake/OnEnable or OnDisable for the objects whose activeInHierarchy changed.
        internal static void RefreshActive(GameObject go)
        {
            if (go == null) return;
            bool now = go.activeInHierarchy;
            if (now != go.m_activeCached)
            {
                go.m_activeCached = now;
                foreach (Component c in go.m_components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null || b.m_destroyed) continue;
                    if (now)
                    {
                        Activate(b);
                        if (!go.m_activeCached) break;
                    }
                    else Deactivate(b);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray()) RefreshActive(child.m_gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_destroyed || b.m_gameObject == null || !b.m_gameObject.m_activeCached || !b.m_awoken) return;
            if (b.m_enabled && !b.m_onEnableCalled)
            {
                b.m_onEnableCalled = true;
                MethodInfo onEnable = MessagesOf(b.GetType()).OnEnable;
                if (onEnable != null) Call(b, onEnable, null);
            }
            else if (!b.m_enabled && b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                MethodInfo onDisable = MessagesOf(b.GetType()).OnDisable;
                if (onDisable != null) Call(b, onDisable, null);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            PendingDestroy d = new PendingDestroy();
            d.target = obj;
            d.due = Time.s_time + delay;
            s_destroys.Add(d);
        }

        static void ProcessDestroys()
        {
            List<PendingDestroy> due = s_destroys.FindAll(d => d.due <= Time.s_time + Epsilon);
            s_destroys.RemoveAll(d => d.due <= Time.s_time + Epsilon);
            foreach (PendingDestroy d in due) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.m_isAsset)
                {
                    Debug.LogError("Destroying assets is not permitted to avoid data loss: " + go.name);
                    return;
                }
                List<GameObject> tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_components.ToArray())
                        if (c is Behaviour) Deactivate((Behaviour)c);
                foreach (GameObject g in tree)
                    foreach (Component c in g.m_components.ToArray())
                        SendOnDestroy(c);
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                foreach (GameObject g in tree) MarkDestroyed(g);
                SceneObjects.Removed();
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + comp.name + "'. Destroy the GameObject instead.");
                    return;
                }
                if (comp is Behaviour) Deactivate((Behaviour)comp);
                SendOnDestroy(comp);
                if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
                comp.m_destroyed = true;
                return;
            }
            obj.m_destroyed = true;
        }

        static void SendOnDestroy(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !b.m_awoken || b.m_destroyed) return;
            MethodInfo m = MessagesOf(b.GetType()).OnDestroy;
            if (m != null) Call(b, m, null);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.m_children) Collect(child.m_gameObject, into);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            go.m_activeCached = false;
            foreach (Component c in go.m_components)
            {
                c.m_destroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) StopAllCoroutines(mb);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_destroyed || !owner.m_gameObject.m_activeCached)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.m_owner = owner;
            co.m_routine = routine;
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { co.m_done = true; return; }
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_done = true;
                    return;
                }
                if (co.m_done) return;
                if (!more) { co.m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { co.m_stack.Push((IEnumerator)y); continue; }
                co.m_yieldFrame = Time.s_frameCount;
                co.m_yieldedAtEndOfFrame = s_atEndOfFrame;
                co.m_waitFor = y;
                if (y is WaitForSeconds) { co.m_wait = Coroutine.Wait.Seconds; co.m_waitUntil = Time.s_time + ((WaitForSeconds)y).m_seconds; }
                else if (y is WaitForSecondsRealtime) { co.m_wait = Coroutine.Wait.RealtimeSeconds; co.m_waitUntil = Time.s_realtime + ((WaitForSecondsRealtime)y).m_seconds; }
                else if (y is WaitForEndOfFrame) co.m_wait = Coroutine.Wait.EndOfFrame;
                else if (y is Coroutine || y is AsyncOperation || y is WWW) co.m_wait = Coroutine.Wait.UntilDone;
                else co.m_wait = Coroutine.Wait.NextFrame;
                return;
            }
        }

        static bool s_atEndOfFrame;

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            bool later = Time.s_frameCount > co.m_yieldFrame;
            if (co.m_wait == Coroutine.Wait.EndOfFrame) return endOfFrame && (later || !co.m_yieldedAtEndOfFrame);
            if (endOfFrame || !later) return false;
            switch (co.m_wait)
            {
                case Coroutine.Wait.Seconds: return Time.s_time + Epsilon >= co.m_waitUntil;
                case Coroutine.Wait.RealtimeSeconds: return Time.s_realtime + Epsilon >= co.m_waitUntil;
                case Coroutine.Wait.UntilDone:
                    if (co.m_waitFor is Coroutine) return ((Coroutine)co.m_waitFor).m_done;
                    if (co.m_waitFor is WWW) return ((WWW)co.m_waitFor).isDone;
                    return ((AsyncOperation)co.m_waitFor).isDone;
                default: return true;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            s_atEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine co in s_coroutines.ToArray())
                {
                    if (co.m_done) continue;
                    if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.m_activeCached) { co.m_done = true; continue; }
                    if (Ready(co, endOfFrame)) Step(co);
                }
            }
            finally { s_atEndOfFrame = false; }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine)
        {
            foreach (Coroutine co in s_coroutines)
                if (co.m_owner == owner && ((routine != null && co.m_routine == routine) || co == coroutine)) co.m_done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines)
                if (co.m_owner == owner) co.m_done = true;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            PendingInvoke p = new PendingInvoke();
            p.owner = owner;
            p.method = method;
            p.due = Time.s_time + delay;
            p.repeat = repeat;
            s_invokes.Add(p);
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke p in s_invokes.ToArray())
            {
                if (p.cancelled) continue;
                if (p.owner.m_destroyed) { p.cancelled = true; continue; }
                if (Time.s_time + Epsilon < p.due || !p.owner.m_gameObject.m_activeCached) continue;
                if (p.repeat > 0f) p.due += p.repeat;
                else p.cancelled = true;
                CallByName(p.owner, p.method, null);
            }
            s_invokes.RemoveAll(p => p.cancelled);
        }
    }
}

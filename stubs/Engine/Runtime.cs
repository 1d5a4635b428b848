// Stand-in for the Unity engine: the frame loop, script messages, coroutines, invokes, Time and Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, realNow, fixedAccumulator;
        internal static float frameDelta = 1f / 60;
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Inside FixedUpdate (and the physics step after it) deltaTime is the fixed step, as in Unity.
        public static float deltaTime => Loop.inFixed ? fixedDeltaTime : frameDelta;
        public static float time => (float)now;
        public static float realtimeSinceStartup => (float)realNow;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            now = realNow = fixedAccumulator = 0;
            frameDelta = 1f / 60;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public static class Input
    {
        /// <summary>
        /// Only button 0 can ever report a press in this stub; in Unity the other mouse buttons,
        /// such as 1 and 2, report their own presses too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Loop.pressed;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal double wake;   // scaled time to resume at (WaitForSeconds), else 0
        internal int frame;     // frame of the last yield
        internal object waitOn; // a Coroutine or AsyncOperation to wait for
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> handlers;
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress here jumps straight from 0 to 1; Unity can report values in between while an
        /// operation is still running.
        /// </summary>
        public float progress => isDone ? 1 : 0;

        // A handler added after completion runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else handlers += value; }
            remove { handlers -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            handlers?.Invoke(this);
        }
    }

    // The engine's state: live objects, behaviours, coroutines, invokes and the frame step.
    internal static class Loop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth;
        internal static bool inFixed, pressed, buildingAsset;
        // Input queued by the host for the next frame.
        internal static bool pendingPress, pendingSelectSet;
        internal static GameObject pendingSelect;
        internal static Action pendingClick;

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public double due;
            public float rate;
            public bool cancelled;
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); unstarted.Clear(); pending.Clear();
            coroutines.Clear(); invokes.Clear(); toDestroy.Clear();
            deferDepth = 0;
            inFixed = pressed = pendingPress = pendingSelectSet = buildingAsset = false;
            pendingSelect = null;
            pendingClick = null;
            EventSystems.EventSystem.current.currentSelectedGameObject = null;
            Time.Reset();
        }

        // While deferred (scene build, Instantiate), new behaviours get Awake/OnEnable only at the end.
        internal static void BeginDefer() => deferDepth++;

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var woken = pending.ToArray();
            pending.Clear();
            foreach (MonoBehaviour mb in woken) mb.deferred = false;
            foreach (MonoBehaviour mb in woken) Wake(mb);
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.go.isAsset) return;
            behaviours.Add(mb);
            unstarted.Add(mb);
            if (deferDepth > 0) { mb.deferred = true; pending.Add(mb); }
            else Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.deferred || mb.go.isAsset || !mb.go.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.onEnabled) return;
            mb.onEnabled = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled) Wake(mb);
            else Sleep(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.isAsset) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (active) Wake(mb);
                else { Sleep(mb); StopAll(mb, true, true); }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
        }

        // Finds a message method by name on the type or its bases, public or not.
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return methods[(type, name)] = m;
        }

        // Calls a message; an exception is reported and the frame goes on, as in Unity.
        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static void Report(Exception e) => Console.Error.WriteLine("Exception: " + e);

        static void RunStarts()
        {
            if (unstarted.Count == 0) return;
            foreach (MonoBehaviour mb in unstarted.ToArray())
            {
                if (mb.destroyed) unstarted.Remove(mb);
                else if (mb.onEnabled && !mb.started)
                {
                    mb.started = true;
                    unstarted.Remove(mb);
                    Call(mb, "Start");
                }
            }
        }

        static void RunMessage(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.onEnabled && !mb.destroyed) Call(mb, name);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.go.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine to its next wait; a yielded IEnumerator runs nested to its end first.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.done = true;
                    // A coroutine waiting on this one goes on at once, as in Unity.
                    foreach (Coroutine other in coroutines.ToArray()) if (other.waitOn == co && !other.done) Advance(other);
                    return;
                }
                object y = top.Current;
                co.frame = Time.frameCount;
                co.wake = 0;
                co.waitOn = null;
                co.endOfFrame = y is WaitForEndOfFrame;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.wake = Time.now + w.seconds;
                else if (y is Coroutine || y is AsyncOperation) co.waitOn = y;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.done || co.endOfFrame || co.frame >= Time.frameCount) return false;
            if (co.waitOn is Coroutine c) return c.done;
            if (co.waitOn is AsyncOperation a) return a.isDone;
            return Time.now + 1e-6 >= co.wake;
        }

        internal static void StopAll(MonoBehaviour mb, bool coroutines, bool invokes)
        {
            if (coroutines) foreach (Coroutine co in Loop.coroutines) if (co.owner == (object)mb) co.done = true;
            if (invokes) foreach (InvokeEntry e in Loop.invokes) if (e.owner == (object)mb) e.cancelled = true;
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay, float rate) =>
            invokes.Add(new InvokeEntry { owner = mb, name = name, due = Time.now + delay, rate = rate });

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in invokes) if (e.owner == (object)mb && e.name == name) e.cancelled = true;
        }

        // A repeating invoke fires at most once per frame, so a rate below one frame means every frame.
        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.owner.destroyed || Time.now + 1e-6 < e.due) continue;
                if (e.rate < 0) e.cancelled = true;
                else e.due += e.rate;
                Call(e.owner, e.name);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static void QueueDestroy(Object o) => toDestroy.Add(o);

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components) DestroyComponent(c);
                go.transform.Detach();
                go.destroyed = true;
            }
            else if (o is Transform) Console.Error.WriteLine("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            // A destroyed behaviour gets OnDisable here but never OnDestroy, unlike Unity, which
            // sends OnDestroy to behaviours that have been awoken.
            if (c is MonoBehaviour mb) { Sleep(mb); StopAll(mb, true, true); }
            c.destroyed = true;
        }

        internal static void Sweep()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Frame()
        {
            // Every frame here lasts exactly 1/60 of a second scaled by timeScale, and
            // realtimeSinceStartup also grows by exactly 1/60 per frame; in Unity both follow the
            // real clock, so frame lengths vary.
            double dt = 1.0 / 60 * Time.timeScale;
            Time.frameCount++;
            Time.now += dt;
            Time.realNow += 1.0 / 60;
            Time.frameDelta = (float)dt;
            pressed = pendingPress;
            if (pendingSelectSet) EventSystems.EventSystem.current.currentSelectedGameObject = pendingSelect;
            Action click = pendingClick;
            pendingPress = pendingSelectSet = false;
            pendingSelect = null;
            pendingClick = null;

            try { RemoteSettings.OnFrame(); } catch (Exception e) { Report(e); }
            SceneManagement.SceneManager.RunPending();
            RunStarts();
            Time.fixedAccumulator += dt;
            while (Time.fixedDeltaTime > 0 && Time.fixedAccumulator + 1e-9 >= Time.fixedDeltaTime)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                RunStarts();
                inFixed = true;
                try
                {
                    RunMessage("FixedUpdate");
                    Physics2DWorld.Step(Time.fixedDeltaTime);
                }
                finally { inFixed = false; }
            }
            RunStarts();
            try { click?.Invoke(); } catch (Exception e) { Report(e); }
            // Only FixedUpdate and Update are sent each frame; Unity also sends LateUpdate after
            // Update, which this loop never calls.
            RunMessage("Update");
            RunInvokes();
            foreach (Coroutine co in coroutines.ToArray()) if (Ready(co)) Advance(co);
            foreach (Coroutine co in coroutines.ToArray()) if (co.endOfFrame && !co.done) { co.endOfFrame = false; Advance(co); }
            while (toDestroy.Count > 0)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            Sweep();
            pressed = false;
        }
    }
}

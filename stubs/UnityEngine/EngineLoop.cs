// Stand-in for the Unity engine (not the engine itself): MonoBehaviour, coroutines and the player
// loop. The engine finds its messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy,
// OnApplicationPause, OnApplicationQuit) by reflection; so does this. One call to
// EngineLoop.RunFrame advances one frame. See the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)EngineLoop.Call(this, methodName));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutines(this, c => c.Runs(routine));
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutines(this, c => c.method == methodName);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, at = Time.time + time });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke()
        {
            EngineLoop.invokes.RemoveAll(i => i.owner == this);
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return EngineLoop.invokes.Any(i => i.owner == this && i.method == methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool done;

        internal bool Runs(IEnumerator routine)
        {
            return stack.Contains(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// This stub carries only isDone. Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event, and none of them exist here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool _isDone;

        /// <summary>May be set from a background thread (a web request's).</summary>
        public bool isDone
        {
            get { return _isDone; }
            internal set { _isDone = value; }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>No physics step here: resumes on the next frame.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    /// <summary>The stand-in's player loop: what the engine does between the app's scripts.</summary>
    public static class EngineLoop
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat = -1f;
        }

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static int suspended;

        static readonly List<Action> posted = new List<Action>();
        static readonly List<Action> endOfFrame = new List<Action>();

        /// <summary>Set once Application.Quit has closed the app: the host stops running frames.</summary>
        public static bool QuitRequested;

        /// <summary>The host's hook, called after SceneManager.LoadScene has emptied the scene: it builds the scene again.</summary>
        public static Action SceneLoaded;

        /// <summary>
        /// Marks a scene object as blank, with no art: like a serialized reference's placeholder, it
        /// carries whatever component is asked of it and whatever named child is looked for.
        /// </summary>
        public static GameObject Blank(GameObject go)
        {
            go.placeholder = true;
            return go;
        }

        /// <summary>Runs an action on the frame loop's thread at the start of the next frame (any thread may post).</summary>
        public static void Post(Action action)
        {
            lock (posted) posted.Add(action);
        }

        /// <summary>Runs an action at the end of this frame, after the coroutines waiting for it.</summary>
        internal static void AtEndOfFrame(Action action)
        {
            lock (endOfFrame) endOfFrame.Add(action);
        }

        static void RunAll(List<Action> list)
        {
            Action[] actions;
            lock (list)
            {
                actions = list.ToArray();
                list.Clear();
            }
            foreach (Action a in actions)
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
        }

        /// <summary>Advances one frame: Start, Update, coroutines, Invoke, end of frame, Destroy.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            RunAll(posted);
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                object r = Call(mb, "Start");
                if (r is IEnumerator routine) StartCoroutine(mb, routine);
            }
            // Only Start and Update are sent each frame in this stub; Unity also sends FixedUpdate
            // and LateUpdate, and neither message is called here.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled)
                    Call(mb, "Update");
            StepCoroutines(false);
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.at > Time.time) continue;
                if (i.repeat < 0f) invokes.Remove(i);
                else i.at += Math.Max(i.repeat, 0.0001f);
                if (i.owner) Call(i.owner, i.method);
            }
            StepCoroutines(true);
            RunAll(endOfFrame);
            foreach (var d in pendingDestroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                pendingDestroys.Remove(d);
                Object.DestroyImmediate(d.Key);
            }
        }

        /// <summary>What the engine sends when the app goes to the background and back.</summary>
        public static void ApplicationPause(bool paused)
        {
            // Only OnApplicationPause is sent here. Unity also sends OnApplicationFocus when the
            // app loses or regains focus, and this stub never sends it.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken) Call(mb, "OnApplicationPause", paused);
        }

        /// <summary>The app is closing: OnApplicationQuit, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken) Call(mb, "OnApplicationQuit");
            Reset();
        }

        /// <summary>Destroys every object and forgets every coroutine: a new, empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray())
                go.DestroyNow();
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            lock (posted) posted.Clear();
            lock (endOfFrame) endOfFrame.Clear();
        }

        internal static IEnumerable<GameObject> Roots()
        {
            return roots.ToArray();
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject go in Tree(root))
                    yield return go;
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                foreach (GameObject g in Tree(child.gameObject))
                    yield return g;
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.asset && !roots.Contains(go)) roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        internal static void ScheduleDestroy(Object obj, float at)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, at));
        }

        /// <summary>Sends Awake, OnEnable and OnDisable where the object's state calls for them.</summary>
        internal static void ApplyActivation(GameObject go)
        {
            if (suspended > 0) return;
            foreach (GameObject g in Tree(go))
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b) Refresh(b);
        }

        internal static void Refresh(Behaviour b)
        {
            if (suspended > 0 || b.destroyed) return;
            if (b is MonoBehaviour mb && !mb.awoken && b.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Call(mb, "Awake");
                if (b.destroyed) return;
            }
            if (b.isActiveAndEnabled && !b.enableNotified)
            {
                b.enableNotified = true;
                if (b is MonoBehaviour m) Call(m, "OnEnable");
            }
            else if (!b.isActiveAndEnabled && b.enableNotified)
                Disable(b);
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enableNotified) return;
            b.enableNotified = false;
            if (b is MonoBehaviour m)
            {
                Call(m, "OnDisable");
                if (!m.gameObject.activeInHierarchy || m.destroyed)
                    StopCoroutines(m, c => true);
            }
        }

        internal static void Forget(MonoBehaviour mb)
        {
            behaviours.Remove(mb);
        }

        /// <summary>Calls a message by name, as the engine does; an exception is logged, not thrown.</summary>
        public static object Call(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static MethodInfo Find(Type type, string name, int argc)
        {
            string key = type.FullName + ":" + name + ":" + argc;
            lock (methods)
            {
                MethodInfo m;
                if (methods.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
                methods[key] = m;
                return m;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (routine == null) { co.done = true; return co; }
            co.method = routine.GetType().Name.Split('>')[0].TrimStart('<');
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == owner && which(c)) c.done = true;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (!c.owner || !c.owner.gameObject.activeInHierarchy)) c.done = true;
                if (!c.done && (c.waitingFor is WaitForEndOfFrame) == endOfFrame && Ready(c)) Step(c);
                if (c.done) coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.waitingFor;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is CustomYieldInstruction y) return !y.keepWaiting;
            if (w is Coroutine other) return other.done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void Step(Coroutine c)
        {
            while (c.stack.Count > 0 && !c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                c.waitingFor = y;
                return;
            }
            c.done = true;
        }

        /// <summary>Instantiate: copies the object's tree with its components' serialized fields.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            suspended++;
            try
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform))
                        Serialization.CopyFields(from, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, false);
            }
            finally
            {
                suspended--;
            }
            ApplyActivation(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, placeholder = source.placeholder };
            copy.activeSelfValue = source.activeSelfValue;
            copy.placeholder = source.placeholder;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyValues(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(copy);
                copy.components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children.ToArray())
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }
}

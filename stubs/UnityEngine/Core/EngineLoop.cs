// Stand-in for Unity's player loop and Time: EngineLoop runs frames (time, input, scene loads, Start, Update,
// coroutines, animation, LateUpdate, end-of-frame destroys) paced in real time or stepped for tests; World
// keeps the objects and runs the life cycle (magic methods found by name, private ones too); Coroutines
// steps coroutines; Cloner does Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The player loop, driven by the start program and the tests.</summary>
    public static class EngineLoop
    {
        static bool inFrame;
        static bool quitSent;
        static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>True (default): frames are paced at about 30 a second in real time. False: no sleeping, each frame advances time by 1/30 s.</summary>
        public static bool Realtime { get; set; } = true;

        /// <summary>Raised at the start of each frame, after input and scene loads, before any Start/Update.</summary>
        public static event Action FrameStarted;

        /// <summary>Raised by Reset after the engine state is cleared, so other stand-ins can drop their caches and re-read settings.</summary>
        public static event Action Resetting;

        /// <summary>Set by Application.Quit; Run and RunUntil stop when it is set.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Exceptions thrown by game code that the loop caught and logged (as Unity logs them and goes on).</summary>
        public static IReadOnlyList<Exception> Exceptions => exceptions;

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            if (inFrame)
            {
                throw new InvalidOperationException("EngineLoop.Frame called from inside a frame");
            }
            inFrame = true;
            try
            {
                if (!Realtime && Networking.UnityWebRequest.PendingRequests > 0)
                {
                    // Stepped frames don't wait in real time: let a request in flight answer first.
                    Networking.UnityWebRequest.WaitForAnyDone(100);
                }
                Time.BeginFrame(Realtime);
                Input.BeginFrame();
                SceneManager.ProcessPending();
                if (FrameStarted != null)
                {
                    foreach (Action a in FrameStarted.GetInvocationList())
                    {
                        try
                        {
                            a();
                        }
                        catch (Exception e)
                        {
                            World.LogException(e);
                        }
                    }
                }
                World.RunStarts();
                World.CallAll(MagicKind.Update);
                Coroutines.StepAll();
                World.UpdateEngineComponents();
                World.RunStarts();
                World.CallAll(MagicKind.LateUpdate);
                World.ProcessDestroys();
                if (QuitRequested && !quitSent)
                {
                    SendQuit();
                }
            }
            finally
            {
                inFrame = false;
            }
            Time.Pace(Realtime);
        }

        /// <summary>Runs frames for the given seconds of (unscaled) game time, or until quit is requested.</summary>
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds - 0.0001f;
            while (Time.unscaledTime < end && !QuitRequested)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until done() is true (checked before each frame) or maxSeconds of game time pass; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds - 0.0001f;
            while (true)
            {
                if (done())
                {
                    return true;
                }
                if (Time.unscaledTime >= end || QuitRequested)
                {
                    return done();
                }
                Frame();
            }
        }

        /// <summary>Called by Application.Quit: OnApplicationQuit runs (at the end of the current frame, or now between frames) and the loop stops.</summary>
        public static void RequestQuit()
        {
            QuitRequested = true;
            if (!inFrame && !quitSent)
            {
                SendQuit();
            }
        }

        static void SendQuit()
        {
            quitSent = true;
            // Only OnApplicationQuit is sent here, and objects stay live until Reset marks them
            // destroyed without any further calls. Unity, when the application quits, goes on to
            // disable and destroy every object, so OnDisable and OnDestroy also run.
            World.CallAll(MagicKind.OnApplicationQuit);
        }

        /// <summary>Destroys all objects and loaded scenes, clears time, input and coroutines (registered scenes stay), then raises Resetting.</summary>
        public static void Reset()
        {
            if (inFrame)
            {
                throw new InvalidOperationException("EngineLoop.Reset called from inside a frame");
            }
            World.Reset();
            SceneManager.ResetState();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            quitSent = false;
            exceptions.Clear();
            Application.ReloadSettings();
            PlayerPrefs.ResetCache();
            if (Resetting != null)
            {
                Resetting();
            }
        }

        internal static void AddException(Exception e)
        {
            exceptions.Add(e);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Realtime frames are held to about 30 a second, and stepped frames always advance exactly
        /// 1/30 s. Unity by default sets no such rate and runs frames as fast as vSync and the
        /// platform allow.
        /// </summary>
        const float FrameLength = 1f / 30f;
        const float MaximumDeltaTime = 1f / 3f;
        static Stopwatch watch = Stopwatch.StartNew();
        static double frameStart = -1;
        static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        /// <summary>Real seconds since start when EngineLoop.Realtime, else the stepped unscaled time.</summary>
        public static float realtimeSinceStartup => EngineLoop.Realtime ? (float)watch.Elapsed.TotalSeconds : unscaledTime;

        internal static void BeginFrame(bool realtime)
        {
            double now = watch.Elapsed.TotalSeconds;
            float dt = FrameLength;
            if (realtime && frameStart >= 0)
            {
                dt = (float)(now - frameStart);
            }
            if (dt > MaximumDeltaTime)
            {
                dt = MaximumDeltaTime;
            }
            frameStart = now;
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * scale;
            time += deltaTime;
        }

        internal static void Pace(bool realtime)
        {
            if (!realtime)
            {
                return;
            }
            double wait = frameStart + FrameLength - watch.Elapsed.TotalSeconds;
            if (wait > 0.001)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        internal static void Reset()
        {
            frameStart = -1;
            scale = 1f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }
    }

    internal enum MagicKind
    {
        /// <summary>
        /// FixedUpdate and OnGUI have no kind here, so Magic never looks them up and this loop
        /// never calls them. Unity calls both as part of its player loop.
        /// </summary>
        Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, Count
    }

    /// <summary>The magic methods of a script type, found by name (private too), cached per type.</summary>
    internal static class Magic
    {
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<(Type, string), MethodInfo[]> named = new Dictionary<(Type, string), MethodInfo[]>();

        public static MethodInfo Get(Type type, MagicKind kind)
        {
            if (!cache.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = new MethodInfo[(int)MagicKind.Count];
                for (int i = 0; i < methods.Length; i++)
                {
                    methods[i] = Find(type, ((MagicKind)i).ToString(), Type.EmptyTypes);
                }
                cache[type] = methods;
            }
            return methods[(int)kind];
        }

        static MethodInfo Find(Type type, string name, Type[] args)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Instance methods of that name with no or one parameter (most derived first), for animation events.</summary>
        public static MethodInfo[] Named(Type type, string name)
        {
            if (!named.TryGetValue((type, name), out MethodInfo[] found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                named[(type, name)] = found;
            }
            return found;
        }

        /// <summary>Invokes a method, logging (not throwing) what it throws, as Unity does.</summary>
        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                World.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                World.LogException(e);
            }
            return null;
        }
    }

    /// <summary>All live GameObjects (creation order) and the life cycle.</summary>
    internal static class World
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> startQueue = new List<Component>();
        static readonly List<(Object obj, float due, bool now)> destroyQueue = new List<(Object, float, bool)>();
        static SceneData ddolScene;

        /// <summary>While above zero (a scene builder or a clone in progress) no life-cycle calls run.</summary>
        internal static int suspended;
        internal static SceneData buildingScene;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            go.sceneData = buildingScene ?? SceneManager.ActiveOrDefault();
        }

        internal static GameObject[] Objects() => objects.ToArray();

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in objects)
            {
                if (go.transform == t)
                {
                    return i;
                }
                if (go.transform.parentRef == null && go.sceneData == t.go.sceneData)
                {
                    i++;
                }
            }
            return i;
        }

        internal static bool IsPrefab(GameObject go) => go.transform.root.go.prefab;

        internal static void MakePrefab(GameObject go)
        {
            go.transform.SetParentRaw(null);
            go.prefab = true;
            go.sceneData = null;
            RefreshTree(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c)
            {
                go = c.go;
            }
            if (Object.IsNull(go) || IsPrefab(go))
            {
                return;
            }
            if (ddolScene == null)
            {
                ddolScene = new SceneData(-1, "DontDestroyOnLoad");
                ddolScene.loaded = true;
            }
            // If the target is a child, its whole root hierarchy is silently moved to the
            // DontDestroyOnLoad scene. Unity only warns for a non-root GameObject and leaves it in
            // its scene.
            go.transform.root.go.sceneData = ddolScene;
        }

        // ---- life cycle ----
        internal static void ComponentAdded(Component c)
        {
            Refresh(c);
        }

        /// <summary>Brings one component's life-cycle state in line with its object's activity and its enabled flag.</summary>
        internal static void Refresh(Component c)
        {
            if (suspended > 0 || c.destroyed || c.go == null || c.go.destroyed)
            {
                return;
            }
            GameObject go = c.go;
            MonoBehaviour mb = c as MonoBehaviour;
            if (go.activeInHierarchy && !c.awoken)
            {
                c.awoken = true;
                c.EngineAwake();
                if (mb != null)
                {
                    Call(mb, MagicKind.Awake);
                }
                if (c.destroyed)
                {
                    return;
                }
            }
            bool want = go.activeInHierarchy && c.awoken && (!(c is Behaviour b) || b.enabled);
            if (want && !c.running)
            {
                c.running = true;
                c.EngineEnable();
                if (mb != null)
                {
                    Call(mb, MagicKind.OnEnable);
                }
                if (!c.started)
                {
                    startQueue.Add(c);
                }
            }
            else if (!want && c.running)
            {
                c.running = false;
                if (mb != null)
                {
                    Call(mb, MagicKind.OnDisable);
                }
                c.EngineDisable();
            }
            if (mb != null && !go.activeInHierarchy)
            {
                Coroutines.StopAll(mb);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (suspended > 0 || go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshTree(child.go);
            }
        }

        internal static void RefreshAll()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        internal static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                Component[] batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (Component c in batch)
                {
                    if (c.started || !c.running || c.destroyed)
                    {
                        continue;
                    }
                    c.started = true;
                    if (c is MonoBehaviour mb)
                    {
                        object result = Call(mb, MagicKind.Start);
                        if (result is IEnumerator routine && mb.go.activeInHierarchy)
                        {
                            Coroutines.Start(mb, routine);
                        }
                    }
                }
            }
        }

        static object Call(MonoBehaviour mb, MagicKind kind)
        {
            MethodInfo m = Magic.Get(mb.GetType(), kind);
            return m == null ? null : Magic.Invoke(mb, m, null);
        }

        /// <summary>Calls a magic method on every running, started script of the active objects, in creation order.</summary>
        internal static void CallAll(MagicKind kind)
        {
            bool needsStart = kind == MagicKind.Update || kind == MagicKind.LateUpdate;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.running && !mb.destroyed && (mb.started || !needsStart))
                    {
                        if (Magic.Get(mb.GetType(), kind) != null)
                        {
                            Call(mb, kind);
                        }
                    }
                }
            }
        }

        /// <summary>The animation step of the frame: Animation, Animator and the other engine components that change over time.</summary>
        internal static void UpdateEngineComponents()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (c is IEngineUpdate u && c.running && !c.destroyed)
                    {
                        try
                        {
                            u.EngineUpdate();
                        }
                        catch (Exception e)
                        {
                            LogException(e);
                        }
                    }
                }
            }
        }

        internal static void CallCreated(ScriptableObject so)
        {
            foreach (MagicKind k in new[] { MagicKind.Awake, MagicKind.OnEnable })
            {
                MethodInfo m = Magic.Get(so.GetType(), k);
                if (m != null)
                {
                    Magic.Invoke(so, m, null);
                }
            }
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float t)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            destroyQueue.Add((obj, Time.time + t, t <= 0f));
        }

        internal static void ProcessDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                for (int i = 0; i < destroyQueue.Count; i++)
                {
                    var entry = destroyQueue[i];
                    if (entry.now || Time.time >= entry.due)
                    {
                        destroyQueue.RemoveAt(i);
                        DestroyNow(entry.obj);
                        any = true;
                        break;
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform)
            {
                LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                Shutdown(new[] { c });
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                // Any other object, such as a ScriptableObject, is only flagged as destroyed, and
                // none of its methods run. Unity calls OnDisable and then OnDestroy on a
                // ScriptableObject when it is destroyed.
                obj.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            List<Component> comps = new List<Component>();
            foreach (GameObject g in all)
            {
                comps.AddRange(g.components);
            }
            Shutdown(comps.ToArray());
            root.transform.SetParentRaw(null);
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
                objects.Remove(g);
            }
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.transform.children)
            {
                Collect(t.go, all);
            }
        }

        /// <summary>OnDisable for the running ones, coroutines stopped, then OnDestroy for the awoken ones.</summary>
        static void Shutdown(Component[] comps)
        {
            foreach (Component c in comps)
            {
                if (c.running)
                {
                    c.running = false;
                    if (c is MonoBehaviour m)
                    {
                        Call(m, MagicKind.OnDisable);
                    }
                    c.EngineDisable();
                }
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Component c in comps)
            {
                if (c.awoken && c is MonoBehaviour mb)
                {
                    Call(mb, MagicKind.OnDestroy);
                }
            }
        }

        // ---- finding ----
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || IsPrefab(go) || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>Every live object of the type, inactive ones and prefabs included.</summary>
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static List<GameObject> RootsOf(SceneData scene)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (go.transform.parentRef == null && !go.prefab && go.sceneData == scene)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        // ---- logging ----
        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            EngineLoop.AddException(e);
            // In this stub the exception is written only to standard error and recorded in
            // EngineLoop.Exceptions. Unity routes it through its logger, so handlers such as
            // Application.logMessageReceived receive it.
            Console.Error.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        internal static void LogError(string message)
        {
            Console.Error.WriteLine("[error] " + message);
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
            suspended = 0;
            buildingScene = null;
            ddolScene = null;
            Coroutines.Clear();
        }
    }

    /// <summary>Engine components that change every frame in the animation step (Animation, Animator, ...).</summary>
    internal interface IEngineUpdate
    {
        void EngineUpdate();
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            all.Add(co);
            co.lastStepFrame = Time.frameCount;
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            co.finished = true;
            all.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            for (int i = all.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(all[i].owner, owner))
                {
                    all[i].finished = true;
                    all.RemoveAt(i);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in all)
            {
                co.finished = true;
            }
            all.Clear();
        }

        /// <summary>Resumes the coroutines whose wait is over (after Update).</summary>
        internal static void StepAll()
        {
            foreach (Coroutine co in all.ToArray())
            {
                if (co.finished)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
                {
                    Stop(co);
                    continue;
                }
                if (co.lastStepFrame == Time.frameCount)
                {
                    continue;
                }
                if (!Ready(co))
                {
                    continue;
                }
                co.lastStepFrame = Time.frameCount;
                Step(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitCoroutine != null)
            {
                return co.waitCoroutine.finished;
            }
            if (co.waitOperation != null)
            {
                return co.waitOperation.isDone;
            }
            if (co.waitTime >= 0f)
            {
                return Time.time >= co.waitTime;
            }
            return Time.frameCount >= co.waitFrame;
        }

        static void Step(Coroutine co)
        {
            co.waitCoroutine = null;
            co.waitOperation = null;
            co.waitTime = -1f;
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    World.LogException(e);
                    Stop(co);
                    return;
                }
                if (co.finished)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w)
                {
                    co.waitTime = Time.time + w.seconds;
                }
                else if (y is Coroutine c)
                {
                    co.waitCoroutine = c;
                }
                else if (y is AsyncOperation op)
                {
                    co.waitOperation = op;
                }
                else
                {
                    co.waitFrame = Time.frameCount + 1;
                }
                return;
            }
        }
    }

    /// <summary>Instantiate's copy: a GameObject tree with its components, serialized fields copied, references into the tree remapped.</summary>
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Assembly corelib = typeof(object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject src = original as GameObject;
            if (src == null && original is Component oc)
            {
                src = oc.go;
            }
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    World.CallCreated(so);
                }
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            World.suspended++;
            try
            {
                root = Shell(src, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component)
                    {
                        CopyFields(pair.Key, pair.Value, map, 0);
                    }
                }
                root.name = src.name + "(Clone)";
                Transform rt = root.transform;
                if (parent != null)
                {
                    rt.SetParentRaw(parent);
                }
                if (pos.HasValue)
                {
                    rt.position = pos.Value;
                    rt.rotation = rot.Value;
                }
                else if (parent != null && worldStays)
                {
                    rt.position = src.transform.position;
                    rt.rotation = src.transform.rotation;
                }
            }
            finally
            {
                World.suspended--;
            }
            World.RefreshTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform);
            go.activeFlag = src.activeFlag;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.components.Count; i++)
            {
                Component sc = src.components[i];
                Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.go = go;
                go.components.Add(c);
                map[sc] = c;
            }
            foreach (Transform child in src.transform.children)
            {
                Shell(child.go, map).transform.SetParentRaw(go.transform);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool isEngine = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral)
                    {
                        continue;
                    }
                    if (isEngine)
                    {
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType) && t.GetEvent(f.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
                        {
                            continue;
                        }
                    }
                    else if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || !Serializable(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
                }
            }
        }

        /// <summary>Unity's rule for which field types of a script are serialized.</summary>
        static bool Serializable(Type ft)
        {
            if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(ft) || ft.IsInterface || ft.IsPointer)
            {
                return false;
            }
            if (ft.IsArray)
            {
                // Because an element type is tested by the same rule, nested types such as int[][]
                // or List<List<int>> count as serialized and are copied by Instantiate here.
                // Unity's serializer skips jagged arrays and nested lists.
                return ft.GetArrayRank() == 1 && Serializable(ft.GetElementType());
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(ft.GetGenericArguments()[0]);
            }
            if (ft.Assembly == engine || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft))
            {
                return true;
            }
            return IsSerializableType(ft) && ft.Assembly != corelib && !ft.IsAbstract;
        }

        static bool IsSerializableType(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return v;
            }
            if (v is Delegate d)
            {
                return Remap(d, map);
            }
            if (depth > 10)
            {
                return v;
            }
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                }
                return na;
            }
            if (t.IsGenericType && v is IList list && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    nl.Add(CopyValue(item, map, depth + 1));
                }
                return nl;
            }
            if (t.IsGenericType && v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                {
                    nd[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                }
                return nd;
            }
            if (t.IsValueType)
            {
                if (t.Assembly != engine && t.Assembly != corelib)
                {
                    CopyFields(v, v, map, depth);
                }
                return v;
            }
            if (t.Assembly == engine || v is UnityEngine.Events.UnityEventBase || (IsSerializableType(t) && t.Assembly != corelib))
            {
                object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, depth);
                return n;
            }
            return v;
        }

        static Delegate Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate np = part;
                if (part.Target != null && map.TryGetValue(part.Target, out object target))
                {
                    np = Delegate.CreateDelegate(part.GetType(), target, part.Method);
                }
                result = Delegate.Combine(result, np);
            }
            return result;
        }
    }
}

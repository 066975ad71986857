// Stand-in for Unity's player loop: the host and tests drive frames here (messages, fixed steps, coroutines,
// deferred destroys, scene loads, quit), and it keeps the scene's roots and scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit }

        private static readonly string[] s_MsgNames = Enum.GetNames(typeof(Msg));
        private static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> s_ListFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<GameObject> s_Templates = new List<GameObject>();
        // Every script on a GameObject, in the order they were made: the order messages go out in.
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly HashSet<GameObject> s_Destroying = new HashSet<GameObject>();
        private static string s_PendingScene;
        private static bool s_Building, s_InFrame, s_QuitRequested, s_Quitting;
        private static double s_Time, s_FixedTime;

        // True once Application.Quit has run OnApplicationQuit/OnDisable: Run returns and Frame does nothing.
        public static bool HasQuit { get; private set; }

        // The code given to Application.Quit(int), for the host's process exit.
        public static int ExitCode { get; private set; }

        // ---------------------------------------------------------------- driving

        // One frame of dt seconds without waiting: a pending scene load, Start, the fixed steps that fit,
        // Update, coroutines, LateUpdate, then end-of-frame work. For tests; also moves realtimeSinceStartup on.
        public static void Frame(float dt)
        {
            Time.s_SkippedAhead += dt;
            // Frame hands dt to Step uncapped, whereas Run, like Unity, cuts each frame to
            // Time.maximumDeltaTime; so one long Frame here runs every fixed step that fits in it.
            Step(dt);
        }

        // Frames of frameTime until seconds have passed (for tests).
        public static void Advance(float seconds, float frameTime = 1f / 60f)
        {
            for (float done = 0f; done < seconds - 1e-6f && !HasQuit; done += frameTime)
                Frame(Math.Min(frameTime, seconds - done));
        }

        // Runs frames in real time, paced at Application.targetFrameRate (60 if unset), calling betweenFrames
        // after each; returns when it gives false or Application.Quit has run.
        public static void Run(Func<bool> betweenFrames = null)
        {
            double last = Time.RealTime() - FrameInterval();
            while (!HasQuit)
            {
                double start = Time.RealTime();
                float dt = (float)Math.Min(start - last, Time.maximumDeltaTime);
                last = start;
                Step(dt);
                if (HasQuit || (betweenFrames != null && !betweenFrames())) break;
                double wait = start + FrameInterval() - Time.RealTime();
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        // Destroys everything (with OnDisable/OnDestroy), clears scenes, resources, input and clocks (for tests).
        public static void Reset()
        {
            s_PendingScene = null;
            s_QuitRequested = false;
            foreach (GameObject go in s_Roots.ToArray()) DestroyNow(go);
            foreach (GameObject go in s_Templates.ToArray()) DestroyNow(go);
            s_Roots.Clear();
            s_Templates.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_Coroutines.Clear();
            s_Destroying.Clear();
            HasQuit = false;
            s_Quitting = false;
            ExitCode = 0;
            s_Time = s_FixedTime = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Cursor.visible = true;
            Resources.Clear();
            SceneManager.Clear();
            Camera.Clear();
            Collider.Clear();
            Application.targetFrameRate = -1;
        }

        // Takes a GameObject out of the scene as a prefab template: never active, found or updated;
        // Instantiate makes active clones of it. (Resources.Register does this for GameObjects.)
        public static GameObject MakeTemplate(GameObject go)
        {
            if (Object.IsNull(go) || go.m_IsTemplate) return go;
            if (go.m_Transform.m_Parent != null) go.m_Transform.SetParent(null, false);
            bool was = go.activeInHierarchy;
            s_Roots.Remove(go);
            go.m_IsTemplate = true;
            s_Templates.Add(go);
            if (was) DeactivateTree(go.m_Transform);
            go.m_ActiveSelf = true;
            return go;
        }

        private static double FrameInterval()
        {
            // An unset rate gives 60 frames a second here; Unity's standalone players run
            // unlimited at -1 unless vSync holds them back, and its mobile players default to 30.
            return Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 60.0;
        }

        private static void Step(float dt)
        {
            if (HasQuit) return;
            s_InFrame = true;
            try
            {
                Input.BeginFrame();
                if (s_PendingScene != null) LoadPendingScene();
                Time.frameCount++;
                s_Time += dt;
                Time.unscaledDeltaTime = dt;
                Time.unscaledTime = (float)s_Time;
                // Time.timeScale plays no part here: deltaTime, time and the fixed-step clock all
                // run on the unscaled dt, whereas Unity scales them, so a scale of zero stops
                // FixedUpdate and WaitForSeconds there.
                Time.deltaTime = dt;
                Time.time = (float)s_Time;
                RunStarts();
                float step = Time.fixedDeltaTime;
                while (step > 0f && s_FixedTime + step <= s_Time + 1e-6)
                {
                    s_FixedTime += step;
                    Time.inFixedTimeStep = true;
                    Time.deltaTime = step;
                    Time.time = Time.fixedTime = (float)s_FixedTime;
                    RunStarts();
                    SendAll(Msg.FixedUpdate);
                    Time.inFixedTimeStep = false;
                }
                Time.deltaTime = dt;
                Time.time = (float)s_Time;
                RunStarts();
                SendAll(Msg.Update);
                StepCoroutines(false);
                SendAll(Msg.LateUpdate);
                StepCoroutines(true);
                ProcessDestroys();
                if (s_PendingScene != null) LoadPendingScene();
                if (s_QuitRequested) DoQuit();
                s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
                s_Coroutines.RemoveAll(co => co.m_Done);
            }
            finally
            {
                s_InFrame = false;
                Time.inFixedTimeStep = false;
            }
        }

        private static void RunStarts()
        {
            int count = s_Behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableCalled) continue;
                mb.m_Started = true;
                if (Send(mb, Msg.Start) is IEnumerator routine) StartCoroutine(mb, routine);
            }
        }

        // Only scripts that are awake, enabled on an active object, and started.
        private static void SendAll(Msg msg)
        {
            int count = s_Behaviours.Count;
            // Scripts go in the order they were made; [DefaultExecutionOrder] and the project's
            // execution-order settings, which Unity applies, play no part here.
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (!mb.m_Destroyed && mb.m_Started && mb.m_EnableCalled) Send(mb, msg);
            }
        }

        // An exception is logged and the loop goes on, as in Unity.
        private static object Send(MonoBehaviour mb, Msg msg)
        {
            MethodInfo method = Messages(mb.GetType())[(int)msg];
            if (method == null) return null;
            try
            {
                return method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Message methods, public or not, declared by the class or a base class; the most derived wins.
        private static MethodInfo[] Messages(Type type)
        {
            if (s_Messages.TryGetValue(type, out MethodInfo[] methods)) return methods;
            methods = new MethodInfo[s_MsgNames.Length];
            for (int m = 0; m < methods.Length; m++)
            {
                for (Type k = type; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                {
                    MethodInfo found = k.GetMethod(s_MsgNames[m], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (found != null && !found.IsGenericMethodDefinition) { methods[m] = found; break; }
                }
            }
            s_Messages[type] = methods;
            return methods;
        }

        // ---------------------------------------------------------------- objects and components

        internal static List<GameObject> Roots() { return s_Roots; }

        internal static int RootIndex(GameObject go) { return s_Roots.IndexOf(go); }

        internal static void SetRoot(GameObject go, bool isRoot)
        {
            if (isRoot)
            {
                if (!go.m_IsTemplate && !go.m_Destroyed) s_Roots.Add(go);
            }
            else if (!s_Roots.Remove(go) && go.m_IsTemplate && s_Templates.Remove(go))
            {
                go.m_IsTemplate = false;
            }
        }

        // Makes a component for owner, through a private constructor if that is all there is.
        internal static Component Construct(Type type, GameObject owner)
        {
            Component.s_PendingOwner = owner;
            Component.s_PendingType = type;
            try
            {
                Component c;
                try
                {
                    c = (Component)Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    c = (Component)RuntimeHelpers.GetUninitializedObject(type);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                c.m_GameObject = owner;
                return c;
            }
            finally
            {
                Component.s_PendingOwner = null;
                Component.s_PendingType = null;
            }
        }

        // A component now sits on its GameObject: null public List<T> fields get an empty list (as Unity's
        // serializer leaves them), and when wake is set and the object is active, Awake and OnEnable run now.
        internal static void ComponentAdded(Component c, bool wake)
        {
            c.OnAttached();
            FillLists(c);
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                if (wake && !s_Building) Activate(mb);
            }
        }

        private static void FillLists(Component c)
        {
            Type type = c.GetType();
            if (!s_ListFields.TryGetValue(type, out FieldInfo[] fields))
            {
                var found = new List<FieldInfo>();
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (!f.IsInitOnly && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) found.Add(f);
                s_ListFields[type] = fields = found.ToArray();
            }
            foreach (FieldInfo f in fields)
                if (f.GetValue(c) == null) f.SetValue(c, Activator.CreateInstance(f.FieldType));
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, Msg.Awake);
            }
            if (!mb.m_Destroyed && mb.enabled && !mb.m_EnableCalled && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                Send(mb, Msg.OnEnable);
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Send(mb, Msg.OnDisable);
        }

        // After SetActive or SetParent: wakes/enables or disables the subtree if its active state changed.
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go.m_Destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now)
            {
                if (!s_Building) ActivateTree(go.m_Transform);
            }
            else DeactivateTree(go.m_Transform);
        }

        private static void ActivateTree(Transform t)
        {
            if (!t.m_GameObject.activeInHierarchy) return;
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb) Activate(mb);
            foreach (Transform child in t.m_Children.ToArray()) ActivateTree(child);
        }

        // Scripts on an object that goes inactive get OnDisable and lose their coroutines.
        private static void DeactivateTree(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb);
                    StopCoroutine(mb, null, null);
                }
            }
            foreach (Transform child in t.m_Children.ToArray()) DeactivateTree(child);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || mb.m_Destroyed) return;
            if (mb.enabled)
            {
                if (mb.m_Awoken && !s_Building) Activate(mb);
            }
            else Deactivate(mb);
        }

        internal static void DestroyLater(Object obj)
        {
            if (Object.IsNull(obj)) return;
            foreach (Object pending in s_PendingDestroy)
                if (ReferenceEquals(pending, obj)) return;
            s_PendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            GameObject go = c.m_GameObject;
            if (go != null && c is MonoBehaviour mb)
            {
                Deactivate(mb);
                if (mb.m_Awoken) Send(mb, Msg.OnDestroy);
                StopCoroutine(mb, null, null);
            }
            if (go != null) go.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // OnDisable for what was enabled, then OnDestroy for what was awake, over the whole subtree.
        private static void DestroyGameObject(GameObject go)
        {
            if (!s_Destroying.Add(go)) return;
            try
            {
                var all = new List<GameObject>();
                Collect(go.m_Transform, all);
                if (go.activeInHierarchy) DeactivateTree(go.m_Transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c is MonoBehaviour mb && !mb.m_Destroyed)
                        {
                            Deactivate(mb);
                            if (mb.m_Awoken) Send(mb, Msg.OnDestroy);
                            StopCoroutine(mb, null, null);
                        }
                    }
                }
                Transform t = go.m_Transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                else
                {
                    s_Roots.Remove(go);
                    s_Templates.Remove(go);
                }
                foreach (GameObject g in all)
                {
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components) c.m_Destroyed = true;
                }
            }
            finally
            {
                s_Destroying.Remove(go);
            }
        }

        private static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children) Collect(child, all);
        }

        // ---------------------------------------------------------------- scenes and quitting

        // Done at the end of the frame, or at the start of the next one when asked between frames.
        internal static void RequestScene(string sceneName) { s_PendingScene = sceneName; }

        // Everything not kept by DontDestroyOnLoad goes; the registered builder makes the new scene, then
        // Awake/OnEnable run for what it made, in the order the components were made.
        private static void LoadPendingScene()
        {
            string sceneName = s_PendingScene;
            s_PendingScene = null;
            Action build = SceneManager.Builder(sceneName);
            // A name with no registered builder is dropped without a message and the current scene
            // stays; Unity logs an error for a scene that is not in the build settings.
            if (build == null) return;
            foreach (GameObject root in s_Roots.ToArray())
                if (!root.m_DontDestroyOnLoad) DestroyNow(root);
            SceneManager.s_ActiveScene = sceneName;
            s_Building = true;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Building = false;
            }
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed) Activate(mb);
        }

        internal static void RequestQuit(int exitCode)
        {
            ExitCode = exitCode;
            if (s_InFrame) s_QuitRequested = true;
            else DoQuit();
        }

        private static void DoQuit()
        {
            if (HasQuit || s_Quitting) return;
            s_Quitting = true;
            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
                if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Send(mb, Msg.OnApplicationQuit);
            // Quitting stops at OnDisable here; Unity also destroys every object when the
            // application quits, so its scripts get OnDestroy as well.
            foreach (MonoBehaviour mb in all)
                if (!mb.m_Destroyed) Deactivate(mb);
            HasQuit = true;
            s_Quitting = false;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_Coroutines.Add(co);
            Resume(co);
            return co;
        }

        // All of the owner's coroutines when both are null.
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (!ReferenceEquals(co.m_Owner, owner)) continue;
                if ((coroutine == null && routine == null) || ReferenceEquals(co, coroutine) || ReferenceEquals(co.m_Routine, routine))
                    co.m_Done = true;
            }
        }

        // After Update: those waiting a frame, for seconds or for another coroutine; at the end of the frame:
        // those waiting for it. Each runs at most once a frame, except a wait for the end of the frame.
        private static void StepCoroutines(bool endOfFrame)
        {
            int count = s_Coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                object waiting = co.m_Waiting;
                bool ready;
                // Any other yielded value, a WaitForFixedUpdate among them, resumes after the next
                // Update; Unity resumes a WaitForFixedUpdate after the physics step instead.
                if (waiting is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || co.m_SteppedInFrame == Time.frameCount) ready = false;
                else if (waiting is WaitForSeconds) ready = Time.time >= co.m_ResumeAt;
                else if (waiting is Coroutine other) ready = other.m_Done;
                else ready = true;
                if (ready) Resume(co);
            }
        }

        private static void Resume(Coroutine co)
        {
            co.m_SteppedInFrame = Time.frameCount;
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) co.m_Done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Waiting = yielded;
                if (yielded is WaitForSeconds wait) co.m_ResumeAt = Time.time + wait.m_Seconds;
                return;
            }
        }
    }
}

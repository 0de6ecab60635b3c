// Stand-in for the Unity player loop (UnityEngine): whoever hosts the scripts drives frames, scenes, resources and the log here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Tuple<Object, float>> pendingDestroys = new List<Tuple<Object, float>>();
        internal static List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static string pendingLevel;
        internal static int deferring;
        static bool inEndOfFrame;
        static Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        public static Action<float> PhysicsStep;
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly List<string> BuildScenes = new List<string>();
        public static readonly List<string> Log = new List<string>();
        public static bool Echo;
        public static bool QuitRequested;

        public static void Reset()
        {
            // As at the end of a program, live scripts get OnDisable and OnDestroy first.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentValue == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            loads.Clear();
            pendingLevel = null;
            deferring = 0;
            Scenes.Clear();
            BuildScenes.Clear();
            resources.Clear();
            Log.Clear();
            QuitRequested = false;
            Time.Reset();
            Application.Reset();
        }

        public static void Frame(float dt = 1f / 60f)
        {
            Time.BeginFrame(dt);
            RunStarts();
            float step = Time.fixedDeltaTime;
            while (step > 0f && Time.fixedTimeValue + step <= Time.timeValue + 1e-5)
            {
                Time.fixedTimeValue += step;
                Time.inFixed = true;
                try
                {
                    CallAll("FixedUpdate");
                    PhysicsStep?.Invoke(step);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    Time.inFixed = false;
                }
            }
            RunStarts();
            CallAll("Update");
            StepCoroutines(false);
            CallAll("LateUpdate");
            inEndOfFrame = true;
            StepCoroutines(true);
            inEndOfFrame = false;
            RunDestroys();
            RunLoads();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Frame(dt);
            }
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds, float dt = 1f / 60f)
        {
            for (float t = 0f; !done(); t += dt)
            {
                if (t >= maxSeconds - 1e-4f)
                {
                    return false;
                }
                Frame(dt);
            }
            return true;
        }

        // Runs build with Awake/OnEnable held back until it returns (as a scene's objects get their fields before Awake).
        public static void Build(Action build)
        {
            deferring++;
            try
            {
                build();
            }
            finally
            {
                deferring--;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parentValue == null)
                {
                    Sync(go);
                }
            }
        }

        public static void Pause(bool paused)
        {
            SendToAll("OnApplicationPause", paused);
            if (paused)
            {
                PlayerPrefs.Save();
            }
        }

        public static void Quit()
        {
            SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        // A GameObject registered here becomes an asset (a prefab): out of the scene, never awake; Instantiate makes scene copies.
        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.isAsset = true;
                Sync(go.transform.root.gameObject);
            }
        }

        internal static Object FindResource(string path)
        {
            return resources.TryGetValue(path, out Object o) ? o : null;
        }

        internal static void Write(string line)
        {
            lock (Log)
            {
                Log.Add(line);
                if (Echo)
                {
                    Console.WriteLine(line);
                }
            }
        }

        // ---- messages ----

        static MethodInfo[] Lookup(Type type, string name)
        {
            var key = (type, name);
            if (!methods.TryGetValue(key, out MethodInfo[] found))
            {
                found = new MethodInfo[2];
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == name && n < 2 && !m.IsGenericMethodDefinition && found[n] == null)
                        {
                            found[n] = m;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }

        internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo[] found = Lookup(mb.GetType(), name);
            // Any message whose method returns IEnumerator starts a coroutine here, Awake and
            // Update included; Unity runs only some messages as coroutines, such as Start, and
            // refuses Awake or Update written as one.
            MethodInfo m = hasArg ? found[1] ?? found[0] : found[0] ?? found[1];
            if (m == null)
            {
                return false;
            }
            object result = Invoke(mb, m, arg);
            if (result is IEnumerator routine)
            {
                mb.StartCoroutine(routine);
            }
            return true;
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static bool Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool found = false;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        found |= Call(mb, name, value, hasValue);
                    }
                }
            }
            MissingReceiver(found, name, options);
            return found;
        }

        internal static void MissingReceiver(bool found, string name, SendMessageOptions options)
        {
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        static void SendToAll(string name, object arg)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed)
                {
                    Send(go, name, arg, arg != null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        static void CallAll(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.enableCalled && mb.started && !mb.destroyed)
                {
                    Call(mb, name);
                }
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.enableCalled && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        // ---- activation ----

        internal static void Sync(GameObject go)
        {
            if (deferring > 0 || go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    SyncBehaviour(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Sync(child.gameObject);
            }
        }

        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            if (deferring > 0 || mb.destroyed)
            {
                return;
            }
            if (!mb.awoken && mb.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            bool active = !mb.destroyed && mb.gameObject.activeInHierarchy;
            if (active && mb.enabledValue && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!(active && mb.enabledValue) && mb.enableCalled)
            {
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
            if (!active)
            {
                StopRoutines(mb, c => !c.invoke);
            }
        }

        // ---- destruction and scenes ----

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    all.Add(t.gameObject);
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.enableCalled)
                        {
                            mb.enableCalled = false;
                            Call(mb, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            Call(mb, "OnDestroy");
                        }
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.parentValue = null;
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                return;
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        Call(mb, "OnDisable");
                    }
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.ForEach(c => c.done |= c.owner.destroyed);
        }

        static void RunDestroys()
        {
            while (true)
            {
                int i = pendingDestroys.FindIndex(p => p.Item2 <= Time.time);
                if (i < 0)
                {
                    return;
                }
                Object o = pendingDestroys[i].Item1;
                pendingDestroys.RemoveAt(i);
                DestroyNow(o);
            }
        }

        static void RunLoads()
        {
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadNow(level);
            }
            foreach (AsyncOperation op in loads.ToArray())
            {
                op.steps++;
                if (op.steps < 3)
                {
                    op.progress = 0.45f * op.steps;
                    continue;
                }
                loads.Remove(op);
                LoadNow(op.level);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        internal static bool SceneExists(string name)
        {
            return Scenes.ContainsKey(name) || BuildScenes.Contains(name);
        }

        static void LoadNow(string name)
        {
            if (!SceneExists(name))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentValue == null && !go.keepOnLoad && !go.isAsset)
                {
                    DestroyNow(go);
                }
            }
            Application.loadedLevelName = name;
            if (Scenes.TryGetValue(name, out Action build) && build != null)
            {
                Build(build);
            }
            int index = BuildScenes.IndexOf(name);
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed)
                {
                    Send(go, "OnLevelWasLoaded", index, true, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour mb, string methodName, object value, bool hasValue)
        {
            MethodInfo[] found = Lookup(mb.GetType(), methodName);
            MethodInfo m = hasValue ? found[1] ?? found[0] : found[0] ?? found[1];
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (!mb.gameObject.activeInHierarchy)
            {
                return StartRoutine(mb, (IEnumerator)null, methodName, false);
            }
            return StartRoutine(mb, Invoke(mb, m, value) as IEnumerator, methodName, false);
        }

        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator routine, string methodName, bool invoke)
        {
            if (!invoke && (mb.destroyed || !mb.gameObject.activeInHierarchy))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            if (routine == null)
            {
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine, methodName = methodName, invoke = invoke };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StartInvoke(MonoBehaviour mb, string methodName, float time, float repeatRate)
        {
            StartRoutine(mb, InvokeRoutine(mb, methodName, time, repeatRate), methodName, true);
        }

        static IEnumerator InvokeRoutine(MonoBehaviour mb, string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                MethodInfo m = Lookup(mb.GetType(), methodName)[0];
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                    yield break;
                }
                Invoke(mb, m, null);
                if (repeatRate < 0f)
                {
                    yield break;
                }
                yield return new WaitForSeconds(repeatRate);
            }
        }

        internal static void StopRoutines(MonoBehaviour mb, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, mb) && match(c))
                {
                    c.done = true;
                }
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    c.done = true;
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        foreach (Coroutine waiting in coroutines.ToArray())
                        {
                            if (waiting.wait == c && !waiting.done && Time.frameCount > waiting.frame)
                            {
                                Step(waiting);
                            }
                        }
                    }
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.frame = y is WaitForEndOfFrame && inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                if (y is WaitForSeconds s)
                {
                    c.until = Time.timeValue + s.seconds;
                }
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.done || c.owner.destroyed || (!c.invoke && !c.owner.gameObject.activeInHierarchy))
            {
                c.done = true;
                return false;
            }
            object w = c.wait;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame && Time.frameCount >= c.frame;
            }
            // Coroutines are stepped only after Update and at end of frame, never inside the
            // fixed-step loop in Frame, so a yielded WaitForFixedUpdate resumes here after an
            // Update at the earliest, while Unity resumes it right after the next physics step.
            if (endOfFrame || Time.frameCount <= c.frame)
            {
                return false;
            }
            if (w is WaitForSeconds)
            {
                return Time.timeValue >= c.until - 1e-6;
            }
            if (w is Coroutine other)
            {
                return other.done;
            }
            return w == null || !(Flag(w, "keepWaiting") ?? !(Flag(w, "isDone") ?? true));
        }

        static bool? Flag(object o, string name)
        {
            object v = o.GetType().GetProperty(name)?.GetValue(o) ?? o.GetType().GetField(name)?.GetValue(o);
            return v as bool?;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (Ready(c, endOfFrame))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}

// Stand-in for the Unity engine: Engine, the host-facing side (frame loop, scenes, lifecycle messages, object copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Time gains this fixed amount each Step, whatever real time passes, unlike Unity's
        /// measured frame time. So a WaitForSeconds(1) yielded from Start at time 0 resumes in the
        /// 31st Step, when time first reaches 1.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        private const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Live objects and components in creation order (destroyed ones are dropped now and then).
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static List<Component> deferred = new List<Component>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<string> logLines = new List<string>();
        private static long orderCounter;
        private static int buildDepth;
        private static int stepIndex;
        private static string pendingLoad;
        private static GameObject prefabHolder;

        internal static double time;
        internal static string loadedLevel = "";

        public static int ScreenWidth { get; set; } = 1280;

        public static int ScreenHeight { get; set; } = 720;

        public static bool SceneLoadPending
        {
            get { return pendingLoad != null; }
        }

        public static bool QuitRequested { get; internal set; }

        public static List<string> LogLines
        {
            get { return logLines; }
        }

        public static int RunningCoroutines
        {
            get
            {
                int count = 0;
                foreach (Coroutine co in coroutines)
                {
                    if (!co.done && IsAlive(co.owner))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public static IEnumerable<GameObject> AllGameObjects
        {
            get
            {
                List<GameObject> list = new List<GameObject>();
                foreach (GameObject go in objects)
                {
                    if (!go.destroyed && !UnderPrefabHolder(go))
                    {
                        list.Add(go);
                    }
                }
                return list;
            }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void RegisterResource(string name, Object asset)
        {
            resources[name] = asset;
        }

        /// <summary>
        /// Prefabs here are children of an inactive DontDestroyOnLoad holder in the live object
        /// list, so their components never get Awake and AllGameObjects skips them. In Unity a
        /// prefab is an asset that belongs to no scene.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            if (Object.IsNull(prefabHolder))
            {
                prefabHolder = new GameObject("Prefabs");
                prefabHolder.active = false;
                prefabHolder.dontDestroyOnLoad = true;
            }
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParentRaw(prefabHolder.transform);
            return prefab;
        }

        public static void SetMousePosition(Vector3 position)
        {
            Input.pendingMouse = position;
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (button >= 0 && button < Input.pendingButtons.Length)
            {
                Input.pendingButtons[button] = down;
            }
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                Input.pendingKeys.Add(key);
            }
            else
            {
                Input.pendingKeys.Remove(key);
            }
        }

        public static void SetScroll(float delta)
        {
            Input.pendingScroll = delta;
        }

        // Runs build with waking deferred, then wakes what it made as a scene load does.
        public static void Build(Action build)
        {
            buildDepth++;
            try
            {
                build();
            }
            finally
            {
                buildDepth--;
                if (buildDepth == 0)
                {
                    WakeDeferred();
                }
            }
        }

        /// <summary>
        /// The stub sends no FixedUpdate and sends OnGUI once per Step. Unity calls FixedUpdate on
        /// its own fixed clock and calls OnGUI once or more per frame, once for each GUI event.
        /// Queued destroys take effect only after OnGUI, and a requested scene is built at the very
        /// end of the Step.
        /// </summary>
        public static void Step()
        {
            stepIndex++;
            Input.Apply();
            Component[] snapshot = LiveComponents();
            foreach (Component c in snapshot)
            {
                if (c.awoken && !c.started && c.IsLive)
                {
                    c.started = true;
                    // Send discards the return value, so a Start written as an IEnumerator never
                    // runs its body here. Unity runs such a Start as a coroutine.
                    Send(c, "Start");
                }
            }
            RunMessage(snapshot, "Update");
            RunCoroutines();
            RunMessage(snapshot, "LateUpdate");
            RunMessage(snapshot, "OnGUI");
            FlushDestroys();
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                LoadNow(name);
            }
            time += FrameTime;
        }

        public static void Reset()
        {
            pendingLoad = null;
            for (int pass = 0; pass < 10; pass++)
            {
                List<GameObject> roots = Roots(false);
                if (roots.Count == 0)
                {
                    break;
                }
                foreach (GameObject go in roots)
                {
                    DestroyNow(go);
                }
            }
            foreach (Object asset in resources.Values)
            {
                if (!ReferenceEquals(asset, null))
                {
                    asset.destroyed = true;
                }
            }
            objects.Clear();
            components.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            deferred = new List<Component>();
            scenes.Clear();
            resources.Clear();
            Resources.ClearCache();
            prefabHolder = null;
            buildDepth = 0;
            stepIndex = 0;
            time = 0;
            loadedLevel = "";
            QuitRequested = false;
            ScreenWidth = 1280;
            ScreenHeight = 720;
            Input.Clear();
            PlayerPrefs.ClearCache();
            Random.seed = 0;
            logLines.Clear();
        }

        internal static long NextOrder()
        {
            return ++orderCounter;
        }

        internal static void Log(string line)
        {
            logLines.Add(line);
            Console.WriteLine(line);
        }

        // An exception thrown by a script, logged as the engine does, without the frames of the reflection call.
        private static void LogException(Exception e)
        {
            List<string> lines = new List<string>();
            foreach (string line in e.ToString().Split('\n'))
            {
                if (!line.Contains("System.Reflection.") && !line.Contains("InvokeStub_"))
                {
                    lines.Add(line.TrimEnd('\r'));
                }
            }
            Debug.LogError(string.Join("\n", lines));
        }

        internal static void LoadLevel(string name)
        {
            // An unregistered name only logs a warning and leaves any earlier pending load in
            // place. Unity reports an error for a scene it cannot load.
            if (name == null || !scenes.ContainsKey(name))
            {
                Debug.LogWarning("Scene " + name + " has no builder yet");
                return;
            }
            pendingLoad = name;
        }

        private static void LoadNow(string name)
        {
            foreach (GameObject go in Roots(true))
            {
                DestroyNow(go);
            }
            Compact();
            loadedLevel = name;
            try
            {
                Build(scenes[name]);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        // The live root objects; with sceneOnly, not those given to DontDestroyOnLoad.
        private static List<GameObject> Roots(bool sceneOnly)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (!go.destroyed && ReferenceEquals(go.transform.parentTransform, null) && !(sceneOnly && go.dontDestroyOnLoad))
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        private static bool UnderPrefabHolder(GameObject go)
        {
            if (ReferenceEquals(prefabHolder, null))
            {
                return false;
            }
            for (Transform t = go.transform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (ReferenceEquals(t.gameObject, prefabHolder))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsAlive(MonoBehaviour owner)
        {
            return !owner.destroyed && !owner.gameObject.destroyed && owner.gameObject.activeInHierarchy;
        }

        private static Component[] LiveComponents()
        {
            Compact();
            return components.ToArray();
        }

        private static void Compact()
        {
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(go => go.destroyed);
        }

        private static void RunMessage(Component[] snapshot, string message)
        {
            foreach (Component c in snapshot)
            {
                if (c.started && FindMessage(c.GetType(), message) != null && c.IsLive)
                {
                    Send(c, message);
                }
            }
        }

        // ---- Components and messages ----

        internal static void Attach(GameObject go, Component component)
        {
            component.owner = go;
            component.order = NextOrder();
            go.components.Add(component);
            components.Add(component);
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            (Type, string) key = (type, message);
            MethodInfo found;
            if (messages.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(message, DeclaredInstance, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messages[key] = found;
            return found;
        }

        // Calls the named message on a component if it has one; an exception is logged, as the engine does.
        internal static void Send(Component component, string message)
        {
            MethodInfo method = FindMessage(component.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        // A component whose GameObject is (now) active in the hierarchy: Awake once, then OnEnable.
        internal static void Wake(Component c)
        {
            // While any Build is running, this also holds for Object.Instantiate. A copy made
            // inside a scene builder gets Awake and OnEnable only when the outermost Build
            // returns, where Unity's Instantiate calls them before it returns.
            if (buildDepth > 0)
            {
                if (!c.queued)
                {
                    c.queued = true;
                    deferred.Add(c);
                }
                return;
            }
            Awaken(c);
            Enable(c);
        }

        private static void Awaken(Component c)
        {
            if (!c.destroyed && !c.awoken && c.owner.activeInHierarchy)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
        }

        internal static void Enable(Component c)
        {
            if (c.awoken && !c.enableCalled && c.IsLive)
            {
                c.enableCalled = true;
                Send(c, "OnEnable");
            }
        }

        private static void WakeDeferred()
        {
            List<Component> list = deferred;
            deferred = new List<Component>();
            list.Sort((a, b) => a.order.CompareTo(b.order));
            foreach (Component c in list)
            {
                c.queued = false;
            }
            foreach (Component c in list)
            {
                Awaken(c);
            }
            foreach (Component c in list)
            {
                Enable(c);
            }
        }

        // Runs what follows a change of go's active state; wasActive: whether it was active in the hierarchy before.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive)
            {
                foreach (GameObject g in Subtree(go, true))
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Wake(c);
                    }
                }
            }
            else if (wasActive && !nowActive)
            {
                Disable(go);
                EndCoroutines();
            }
        }

        // OnDisable on every enabled component of go and of its children that are active themselves.
        private static void Disable(GameObject go)
        {
            foreach (GameObject g in Subtree(go, true))
            {
                foreach (Component c in g.components.ToArray())
                {
                    Disable(c);
                }
            }
        }

        internal static void Disable(Component c)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                Send(c, "OnDisable");
            }
        }

        // go and its descendants in order; with activeOnly, only through children whose activeSelf is true.
        internal static List<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(go, activeOnly, list);
            return list;
        }

        private static void AddSubtree(GameObject go, bool activeOnly, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
            {
                if (!activeOnly || child.gameObject.active)
                {
                    AddSubtree(child.gameObject, activeOnly, list);
                }
            }
        }

        // ---- Destruction ----

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (!ReferenceEquals(go, null))
            {
                if (go.activeInHierarchy)
                {
                    Disable(go);
                }
                List<GameObject> tree = Subtree(go, false);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        SendDestroy(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                }
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null))
                {
                    parent.children.Remove(go.transform);
                }
                EndCoroutines();
            }
            else if (!ReferenceEquals(component, null))
            {
                if (component is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + component.name + "'.");
                    return;
                }
                Disable(component);
                SendDestroy(component);
                component.destroyed = true;
                if (!ReferenceEquals(component.owner, null))
                {
                    component.owner.components.Remove(component);
                }
                EndCoroutines();
            }
            else
            {
                obj.destroyed = true;
            }
        }

        // OnDestroy on a component that had Awake.
        private static void SendDestroy(Component c)
        {
            if (c.awoken && !c.destroyed)
            {
                c.awoken = false;
                Send(c, "OnDestroy");
            }
        }

        private static void FlushDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        // ---- Coroutines ----

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            co.lastStep = stepIndex;
            co.waitFor = null;
            co.resumeAt = 0;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }
            if (!more)
            {
                co.done = true;
                // What waits on this one goes on at once, as in the engine.
                foreach (Coroutine waiter in coroutines.ToArray())
                {
                    if (ReferenceEquals(waiter.waitFor, co) && !waiter.done && IsAlive(waiter.owner))
                    {
                        Advance(waiter);
                    }
                }
                return;
            }
            // Any other yielded value, null included, just resumes on the next Step. No other
            // YieldInstruction kind is handled, while Unity resumes WaitForEndOfFrame later in the
            // same frame and WaitForFixedUpdate after the physics step.
            object yielded = co.routine.Current;
            WaitForSeconds wait = yielded as WaitForSeconds;
            if (wait != null)
            {
                co.resumeAt = time + wait.seconds;
            }
            else if (yielded is Coroutine)
            {
                co.waitFor = (Coroutine)yielded;
            }
            else if (yielded is IEnumerator && IsAlive(co.owner))
            {
                co.waitFor = StartRoutine(co.owner, (IEnumerator)yielded);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (!IsAlive(co.owner))
                {
                    co.done = true;
                    continue;
                }
                if (co.lastStep >= stepIndex
                    || (co.waitFor != null && !co.waitFor.done)
                    || time + 1e-6 < co.resumeAt)
                {
                    continue;
                }
                Advance(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        private static void EndCoroutines()
        {
            foreach (Coroutine co in coroutines)
            {
                if (!co.done && !IsAlive(co.owner))
                {
                    co.done = true;
                }
            }
        }

        // ---- Copies (Object.Instantiate) ----

        internal static Object Clone(Object original)
        {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (!ReferenceEquals(component, null))
            {
                go = component.gameObject;
            }
            if (ReferenceEquals(go, null))
            {
                Object asset = original.CloneAsset();
                CopyFields(original, asset, asset.GetType(), true, new Dictionary<Object, Object>(), 0);
                return asset;
            }
            // Object's Equals and GetHashCode go by reference, so the map does too.
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(go, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component from = pair.Key as Component;
                if (!ReferenceEquals(from, null) && !(from is Transform))
                {
                    CopyFields(from, pair.Value, from.GetType(), !(from is MonoBehaviour), map, 0);
                }
            }
            ActiveChanged(root, false);
            return ReferenceEquals(component, null) ? root : map[component];
        }

        private static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map)
        {
            bool isRoot = ReferenceEquals(parent, null);
            GameObject copy = new GameObject(isRoot ? from.name + "(Clone)" : from.name);
            copy.active = from.active;
            copy.layer = from.layer;
            copy.hideFlags = from.hideFlags;
            map[from] = copy;
            map[from.transform] = copy.transform;
            Transform t = copy.transform;
            if (isRoot)
            {
                t.localPosition = from.transform.position;
                t.localRotation = from.transform.rotation;
            }
            else
            {
                t.SetParentRaw(parent);
                t.localPosition = from.transform.localPosition;
                t.localRotation = from.transform.localRotation;
            }
            t.localScale = from.transform.localScale;
            foreach (Component c in from.components)
            {
                if (c.destroyed || c is Transform)
                {
                    continue;
                }
                Component componentCopy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(copy, componentCopy);
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)componentCopy).isEnabled = b.isEnabled;
                }
                map[c] = componentCopy;
            }
            foreach (Transform child in from.transform.children)
            {
                if (!child.destroyed)
                {
                    CopyTree(child.gameObject, t, map);
                }
            }
            return copy;
        }

        // Copies the fields of type and its bases below the engine's own classes. all: every field (the engine's
        // built-in components and assets); else the serialized ones (public or [SerializeField], not [NonSerialized]
        // or readonly) of serializable types.
        private static void CopyFields(object from, object to, Type type, bool all, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(DeclaredInstance))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (!all)
                    {
                        bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                        if (!serialized || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !IsSerializable(f.FieldType))
                        {
                            continue;
                        }
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), all, map, depth));
                }
            }
        }

        private static object CopyValue(object value, bool all, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy. Unity's serializer gives a null field of a
            // custom serializable class a new default instance instead.
            if (value == null)
            {
                return null;
            }
            Object engineObject = value as Object;
            if (!ReferenceEquals(engineObject, null))
            {
                Object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : engineObject;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || depth > 10
                || (type.IsValueType && type.Namespace == "UnityEngine"))
            {
                return value;
            }
            if (type.IsArray)
            {
                Array array = (Array)value;
                if (array.Rank != 1)
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), all, map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, all, map, depth + 1));
                }
                return copy;
            }
            if (all && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return Activator.CreateInstance(type, value);
            }
            if (type.Assembly == typeof(Object).Assembly && IsSerializable(type))
            {
                object copy = type.IsValueType ? value : NewInstance(type);
                CopyFields(value, copy, type, false, map, depth + 1);
                return copy;
            }
            return value;
        }

        private static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // Whether the engine would save a field of this type with the object.
        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
            {
                return false;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            if (type.Assembly != typeof(Object).Assembly)
            {
                return false;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine")
            {
                return true;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}

// Stand-in for the Unity player's own loop, which a host program drives: it keeps the live objects,
// runs Awake, Start, FixedUpdate, Update, coroutines, LateUpdate and the end-of-frame Destroy and
// scene loads, runs continuations that await posted back to the frame loop, and logs an exception
// in one callback and goes on, as Unity does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        public const string DontDestroyScene = "DontDestroyOnLoad";

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<Object> pendingDestroy = new HashSet<Object>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        /// <summary>
        /// A null lookup result is cached too, so reflection searches a type for a missing method
        /// only once.
        /// </summary>
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<KeyCode> pressed = new List<KeyCode>();
        private static string pendingScene;
        private static int suspendAwake;
        private static Thread mainThread;
        private static SynchronizationContext context;

        public static float Time { get; private set; }
        public static float DeltaTime { get; private set; }
        public static string ActiveScene { get; private set; }
        public static bool QuitRequested { get; private set; }

        /// <summary>Every Debug line, in order, as it was printed.</summary>
        public static readonly List<string> Lines = new List<string>();

        /// <summary>Set to false to keep Debug lines off the console.</summary>
        public static bool Echo = true;

        private static readonly List<Action> afterLoad = new List<Action>();

        /// <summary>Makes the calling thread the main thread, whose frame loop runs what await posts back.</summary>
        public static void Init()
        {
            mainThread = Thread.CurrentThread;
            context = new MainThreadContext();
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Starts over as a newly started player: no objects, no scene, no network, time zero.</summary>
        public static void Reset()
        {
            // Objects are marked destroyed without any OnDestroy call, and the registered scenes
            // and the method cache are kept.
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            posted.Clear();
            pressed.Clear();
            afterLoad.Clear();
            pendingScene = null;
            ActiveScene = null;
            Time = 0;
            QuitRequested = false;
            Lines.Clear();
            Mirror.NetworkServer.Reset();
        }

        internal static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            lock (Lines)
            {
                Lines.Add(line);
            }
            if (Echo)
            {
                Console.WriteLine(line);
            }
        }

        internal static void Register(GameObject go)
        {
            go.sceneName = ActiveScene;
            objects.Add(go);
        }

        /// <summary>Live objects, newest first.</summary>
        internal static IEnumerable<GameObject> LiveObjects()
        {
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                if (!objects[i].destroyed)
                {
                    yield return objects[i];
                }
            }
        }

        internal static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Web requests sent and not yet answered.</summary>
        internal static int InFlight;

        internal static void Press(KeyCode[] keys) => pressed.AddRange(keys);

        public static void RequestScene(string name) => pendingScene = name;

        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
            }
        }

        /// <summary>The most derived method of that name taking argumentCount parameters (-1: none or one).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argumentCount = -1)
        {
            if (!methods.TryGetValue((type, name, argumentCount), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && (argumentCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argumentCount));
                }
                methods[(type, name, argumentCount)] = method;
            }
            return method;
        }

        /// <summary>Calls a lifecycle or message method by name, if the behaviour has one.</summary>
        public static void Message(MonoBehaviour behaviour, string name, params object[] args)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), name, args.Length);
            if (method != null)
            {
                Call(() => method.Invoke(behaviour, args));
            }
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static void Added(Component component)
        {
            if (suspendAwake == 0 && component.gameObject.activeInHierarchy)
            {
                RunAwake(component);
            }
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (suspendAwake > 0 || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in go.components.ToArray())
            {
                RunAwake(component);
            }
            foreach (Transform child in go.transform)
            {
                AwakeHierarchy(child.gameObject);
            }
        }

        private static void RunAwake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken && !behaviour.destroyed)
            {
                behaviour.awoken = true;
                Message(behaviour, "Awake");
            }
        }

        /// <summary>Unity gives serialized strings, arrays and events a value; so does this.</summary>
        internal static void FillSerializedDefaults(Component component)
        {
            for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (!serialized || field.IsInitOnly || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(string))
                    {
                        field.SetValue(component, "");
                    }
                    else if (field.FieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    }
                    else if (typeof(UnityEvent).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            Step(coroutine);
            if (!coroutine.finished)
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.waitingFor = null;
            while (coroutine.stack.Count > 0 && !coroutine.stopped)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    break;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait)
                {
                    // WaitForSeconds counts game time, so with dt = 1/60 a wait of 0.5 s resumes
                    // on the first frame where Time reaches resumeAt, about 30 frames later.
                    coroutine.resumeAt = Time + wait.seconds;
                }
                else if (current is AsyncOperation || current is Coroutine)
                {
                    coroutine.waitingFor = current;
                }
                // Any other yielded value, null included, resumes the coroutine in the next
                // frame's coroutine pass.
                return;
            }
            coroutine.finished = true;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                bool ownerGone = coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy;
                if (coroutine.stopped || coroutine.finished || ownerGone)
                {
                    coroutine.finished = true;
                    coroutines.Remove(coroutine);
                    continue;
                }
                bool waiting = coroutine.waitingFor is AsyncOperation op ? !op.isDone : coroutine.waitingFor is Coroutine other && !other.finished;
                if (waiting || Time < coroutine.resumeAt)
                {
                    continue;
                }
                Step(coroutine);
                if (coroutine.finished)
                {
                    coroutines.Remove(coroutine);
                }
            }
        }

        internal static void DestroyLater(Object obj) => pendingDestroy.Add(obj);

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                {
                    Message(behaviour, "OnDestroy");
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            var go = (GameObject)obj;
            foreach (Transform child in go.transform)
            {
                DestroyNow(child.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour behaviour && behaviour.awoken)
                {
                    Message(behaviour, "OnDestroy");
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            objects.Remove(go);
        }

        /// <summary>Clones a GameObject, or a component's GameObject, with its children and component fields.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return original;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            suspendAwake++;
            GameObject copy;
            try
            {
                copy = CloneObject(source, map);
                copy.name = source.name + "(Clone)";
                // Clones of a prefab, which Prefab keeps inactive, come out active.
                copy.active = source.active || source.prefab;
                foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopyFields(from, (Component)pair.Value, map);
                    }
                }
                if (parent != null)
                {
                    copy.transform.SetParent(parent, false);
                }
            }
            finally
            {
                suspendAwake--;
            }
            // Awake waits until the whole copy is built and its fields are filled, so Awake on the
            // clone sees its copied fields and its cloned children.
            AwakeHierarchy(copy);
            return original is GameObject ? copy as T : map[original] as T;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, active = source.active };
            map[source] = copy;
            Transform from = source.transform;
            if (from is RectTransform rect)
            {
                copy.components[0] = new RectTransform { gameObject = copy, sizeDelta = rect.sizeDelta, anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, anchoredPosition = rect.anchoredPosition };
            }
            copy.transform.localPosition = from.localPosition;
            copy.transform.localRotation = from.localRotation;
            copy.transform.localScale = from.localScale;
            map[from] = copy.transform;
            foreach (Component component in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in from)
            {
                CloneObject(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity's Instantiate copies only serialized fields, but here every writable
                    // field not marked NonSerialized is copied, private ones included, and any
                    // object other than a Unity Object, an array or a List<T> is shared by
                    // reference with the original.
                    if (!field.IsInitOnly && !field.IsNotSerialized)
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }

        /// <summary>Host side: keeps an object as a prefab, inactive; its clones are active.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            go.active = false;
            go.sceneName = DontDestroyScene;
            return go;
        }

        /// <summary>Host side: sets a serialized field (or property) by name, as Unity's scene loader does.</summary>
        public static void Set(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = t.GetField(name, flags) ?? t.GetField("<" + name + ">k__BackingField", flags);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
                PropertyInfo property = t.GetProperty(name, flags);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + name);
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time += dt;
            DeltaTime = dt;
            // A key given to Input.Press is down for exactly one frame and reported up in the
            // frame after it; nothing stays held.
            Input.up.Clear();
            Input.up.UnionWith(Input.down);
            Input.down.Clear();
            Input.down.UnionWith(pressed);
            pressed.Clear();
            // Continuations posted by await or by other threads run first in the frame, before any
            // Start or Update.
            while (posted.TryDequeue(out Action action))
            {
                Call(action);
            }
            List<MonoBehaviour> behaviours = Behaviours().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                if (Runs(behaviour))
                {
                    behaviour.started = true;
                    Message(behaviour, "Start");
                }
            }
            // Behaviours started in this frame also get their updates in it, while ones added
            // during Update wait for the next frame's Start pass.
            behaviours = Behaviours().Where(b => b.started).ToList();
            // FixedUpdate runs exactly once per frame with that frame's dt, not on Unity's fixed
            // timestep, which may run it zero or several times in a frame.
            EachRunning(behaviours, "FixedUpdate");
            EachRunning(behaviours, "Update");
            RunCoroutines();
            EachRunning(behaviours, "LateUpdate");
            Mirror.NetworkServer.CheckSyncVars();
            foreach (Object obj in pendingDestroy.ToArray())
            {
                DestroyNow(obj);
            }
            pendingDestroy.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours() => objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>();

        private static bool Runs(MonoBehaviour b) => b.awoken && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;

        private static void EachRunning(List<MonoBehaviour> behaviours, string name)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour))
                {
                    Message(behaviour, name);
                }
            }
        }

        private static void LoadNow(string scene)
        {
            if (!scenes.TryGetValue(scene, out Action build))
            {
                Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // Only root objects are destroyed directly, and their children go with them; objects
            // in the DontDestroyOnLoad scene, prefabs included, survive.
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && g.sceneName != DontDestroyScene).ToList())
            {
                DestroyNow(go);
            }
            ActiveScene = scene;
            int before = objects.Count;
            // Awake for the new objects waits until build returns, then runs root by root after
            // the networking hook has seen the new roots.
            suspendAwake++;
            try
            {
                build();
            }
            finally
            {
                suspendAwake--;
            }
            List<GameObject> built = objects.Skip(before).Where(g => g.transform.parent == null).ToList();
            Mirror.NetworkServer.SceneBuilt(built);
            foreach (GameObject go in built)
            {
                AwakeHierarchy(go);
            }
            Debug.Log("Loaded scene " + scene);
            List<Action> callbacks = afterLoad.ToList();
            afterLoad.Clear();
            callbacks.ForEach(Call);
        }

        /// <summary>Runs the action once the requested scene has loaded.</summary>
        internal static void SceneLoaded(Action action) => afterLoad.Add(action);

        internal static void Quit()
        {
            // Awoken behaviours get OnApplicationQuit, disabled ones too; frames stop only where
            // RunUntil checks QuitRequested.
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.awoken).ToList())
            {
                Message(behaviour, "OnApplicationQuit");
            }
            QuitRequested = true;
        }

        /// <summary>Runs frames of dt seconds until the time has passed or the condition holds.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds, float dt = 1f / 60f, bool realTime = false)
        {
            float end = Time + seconds;
            while (Time < end && !QuitRequested)
            {
                if (condition())
                {
                    return true;
                }
                DateTime frameStart = DateTime.UtcNow;
                Frame(dt);
                TimeSpan rest = TimeSpan.FromSeconds(dt) - (DateTime.UtcNow - frameStart);
                if (realTime && rest > TimeSpan.Zero)
                {
                    Thread.Sleep(rest);
                }
                else if (!realTime)
                {
                    // Played faster than real time, the game waits for its web requests: they take no game time.
                    for (int i = 0; i < 10000 && Volatile.Read(ref InFlight) > 0; i++)
                    {
                        // The wait ends after about 10000 sleeps of 1 ms, and the loop then goes
                        // on anyway.
                        Thread.Sleep(1);
                    }
                }
            }
            return condition();
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    d(state);
                }
                else
                {
                    var done = new ManualResetEventSlim();
                    posted.Enqueue(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    // A Send from another thread blocks until a later Frame on the main thread
                    // runs the callback.
                    done.Wait();
                }
            }
        }
    }
}

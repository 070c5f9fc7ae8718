// Stand-in for the Unity engine's player loop: the world, the lifecycle messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, Instantiate's serialized copy, Destroy, time,
// scenes and Application. Engine itself is not Unity API: it is what a host (the example or a test) calls
// to build scenes, run frames and feed input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static bool building;
        private static readonly HashSet<GameObject> kept = new(ReferenceEqualityComparer.Instance);
        private static readonly List<Object> toDestroy = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly List<(string name, Action build)> scenes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        private static int pendingScene = -1;
        private static AsyncOperation pendingAsync;
        private static int pendingAsyncScene;
        internal static GameObject hovered;

        public static IReadOnlyList<GameObject> Roots => roots;

        #region Host

        /// <summary>Adds a scene to the build list; its index is the registration order.</summary>
        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Builds objects as a scene load does: fields set in build are in place before any Awake.</summary>
        public static void Build(Action build)
        {
            var before = roots.ToHashSet(ReferenceEqualityComparer.Instance);
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject root in roots.ToList().Where(r => !before.Contains(r) && r.activeSelf))
            {
                Activate(root);
            }
        }

        /// <summary>A prefab template: it never runs, but Instantiate makes live copies of it.</summary>
        public static GameObject Prefab(string name) => new(name, true) { isAsset = true };

        public static void LoadFirstScene() => LoadNow(0);

        /// <summary>Runs one frame: input, Start, Update, coroutines, LateUpdate, then the end of the frame.</summary>
        public static void Frame()
        {
            foreach (InputAction action in InputAction.enabledActions.ToList()) Safe(action.Process);

            List<MonoBehaviour> behaviours = LiveComponents<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => Runs(b) && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => Runs(b) && b.started)) Send(behaviour, "Update");

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy) coroutines.Remove(coroutine);
                else if (coroutine.Ready()) Step(coroutine);
            }

            foreach (MonoBehaviour behaviour in LiveComponents<MonoBehaviour>().ToList().Where(b => Runs(b) && b.started))
            {
                Send(behaviour, "LateUpdate");
            }

            foreach (Object obj in toDestroy.ToList()) DestroyNow(obj);
            toDestroy.Clear();

            if (pendingAsync != null)
            {
                if (pendingAsync.progress < 0.9f)
                {
                    // Progress here rises by a fixed 0.3 per frame up to 0.9, and the scene loads
                    // on the frame after it reaches 0.9; in Unity, progress follows the real
                    // background load instead.
                    pendingAsync.progress = Math.Min(0.9f, pendingAsync.progress + 0.3f);
                }
                else
                {
                    AsyncOperation operation = pendingAsync;
                    pendingAsync = null;
                    LoadNow(pendingAsyncScene);
                    operation.progress = 1f;
                    operation.isDone = true;
                }
            }
            if (pendingScene >= 0)
            {
                int scene = pendingScene;
                pendingScene = -1;
                LoadNow(scene);
            }

            Input.EndFrame();
            Time.time += Time.deltaTime;
            Time.frameCount++;
        }

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / Time.deltaTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Starts again from an empty world: no objects, scenes, input or time.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToList()) DestroyNow(root);
            roots.Clear();
            kept.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            scenes.Clear();
            pendingScene = -1;
            pendingAsync = null;
            hovered = null;
            EventSystem.current = null;
            InputAction.enabledActions.Clear();
            Input.Clear();
            Time.time = 0;
            Time.frameCount = 0;
        }

        public static void Press(KeyCode key) => Input.Press(key);
        public static void Release(KeyCode key) => Input.held.Remove(key);
        public static void MoveMouse(Vector2 position) => Input.mousePosition = position;
        public static void Scroll(float y) => Input.scrollY = y;

        /// <summary>Puts the pointer over a UI object (null: off the UI), sending exit and enter events.</summary>
        public static void Hover(GameObject target)
        {
            List<GameObject> old = Chain(hovered), now = Chain(target);
            hovered = target;
            var eventData = new PointerEventData(EventSystem.current);
            foreach (GameObject left in old.Where(o => !now.Contains(o)))
            {
                foreach (IPointerExitHandler handler in left.components.OfType<IPointerExitHandler>().ToList()) handler.OnPointerExit(eventData);
            }
            foreach (GameObject entered in now.Where(o => !old.Contains(o)))
            {
                foreach (IPointerEnterHandler handler in entered.components.OfType<IPointerEnterHandler>().ToList()) handler.OnPointerEnter(eventData);
            }
        }

        private static List<GameObject> Chain(GameObject gameObject)
        {
            var chain = new List<GameObject>();
            for (Transform step = gameObject ? gameObject.transform : null; step is not null; step = step.parent) chain.Add(step.gameObject);
            return chain;
        }

        #endregion

        #region Lifecycle

        /// <summary>Active objects of the running world, depth first in hierarchy order.</summary>
        public static IEnumerable<GameObject> LiveObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.activeSelf && !r.destroyed).Reverse());
            while (stack.Count > 0)
            {
                GameObject gameObject = stack.Pop();
                yield return gameObject;
                foreach (Transform child in gameObject.transform.children.Where(c => c.gameObject.activeSelf).Reverse()) stack.Push(child.gameObject);
            }
        }

        internal static IEnumerable<T> LiveComponents<T>() => LiveObjects().ToList().SelectMany(g => g.components.OfType<T>());

        private static bool Runs(MonoBehaviour behaviour) =>
            !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.IsLive && behaviour.gameObject.activeInHierarchy;

        internal static void Activate(GameObject gameObject)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList()) Wake(behaviour);
            foreach (Transform child in gameObject.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.destroyed || !behaviour.gameObject.activeInHierarchy) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.onEnabled && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.onEnabled = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject gameObject)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().Where(b => b.onEnabled).ToList())
            {
                behaviour.onEnabled = false;
                Send(behaviour, "OnDisable");
            }
            foreach (Transform child in gameObject.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void EnabledChanged(MonoBehaviour behaviour)
        {
            if (building || !behaviour.gameObject.IsLive || !behaviour.gameObject.activeInHierarchy) return;
            if (behaviour.enabled) Wake(behaviour);
            else if (behaviour.onEnabled)
            {
                behaviour.onEnabled = false;
                Send(behaviour, "OnDisable");
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type step = type; method == null && step != typeof(MonoBehaviour); step = step.BaseType)
                {
                    method = step.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            Safe(() =>
            {
                object result = method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine) StartCoroutine(behaviour, routine);
            });
        }

        /// <summary>As Unity does, an exception in one script is logged and the frame goes on.</summary>
        private static void Safe(Action action)
        {
            // Only the exception's type name and message go to standard error, with no stack
            // trace; Unity logs the full exception to its console.
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"{exception.GetType().Name}: {exception.Message}");
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj) toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component component)
            {
                if (component is Transform) return;
                if (component is MonoBehaviour behaviour) EndBehaviour(behaviour);
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            var gameObject = (GameObject)obj;
            if (gameObject.IsLive && gameObject.activeInHierarchy) Deactivate(gameObject);
            MarkDestroyed(gameObject);
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            roots.Remove(gameObject);
            kept.Remove(gameObject);
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children.ToList()) MarkDestroyed(child.gameObject);
            foreach (Component component in gameObject.components.ToList())
            {
                if (component is MonoBehaviour behaviour) EndBehaviour(behaviour);
                component.destroyed = true;
            }
            gameObject.destroyed = true;
        }

        private static void EndBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.onEnabled)
            {
                behaviour.onEnabled = false;
                Send(behaviour, "OnDisable");
            }
            if (behaviour.awoken) Send(behaviour, "OnDestroy");
            StopCoroutines(behaviour);
        }

        internal static void Keep(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : (GameObject)target;
            kept.Add(gameObject.transform.root.gameObject);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(c => ReferenceEquals(c.owner, owner));

        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Safe(() => more = coroutine.routine.MoveNext());
            if (!more)
            {
                coroutines.Remove(coroutine);
                return;
            }
            coroutine.steppedFrame = Time.frameCount;
            coroutine.wait = coroutine.routine.Current;
            if (coroutine.wait is WaitForSeconds wait) coroutine.resumeAt = Time.time + wait.seconds;
        }

        #endregion

        #region Instantiate

        /// <summary>
        /// Copies the hierarchy and what Unity serializes (public and [SerializeField] fields) into new
        /// instances; references into the original hierarchy point to the copy's own parts.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, bool placed, (Vector3 position, Quaternion rotation)? pose) where T : Object
        {
            GameObject source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform).ToList())
            {
                CopyFields(pair.Key, pair.Value, typeof(Component), map);
            }

            clone.transform.Attach(parent);
            if (placed && pose.HasValue)
            {
                clone.transform.position = pose.Value.position;
                clone.transform.rotation = pose.Value.rotation;
            }
            if (!building && clone.IsLive && clone.activeInHierarchy) Activate(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, true) { layer = source.layer, tag = source.tag };
            clone.activeSelf = source.activeSelf;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components.Where(c => c is not Transform))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        private static readonly object NotSerialized = new();

        private static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (; type != null && type != stopAt && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute))) || field.IsDefined(typeof(SerializeField));
                    if (serialized && !typeof(Delegate).IsAssignableFrom(field.FieldType)) yield return field;
                }
            }
        }

        private static void CopyFields(object source, object target, Type stopAt, Dictionary<object, object> map)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType(), stopAt))
            {
                object value = Remap(field.GetValue(source), map);
                if (value != NotSerialized) field.SetValue(target, value);
            }
        }

        /// <summary>As Unity's serializer leaves them, serialized strings, lists and serializable classes are never null.</summary>
        internal static void InitializeSerialized(Object target)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType(), typeof(Object)).Where(f => f.GetValue(target) == null))
            {
                Type type = field.FieldType;
                if (type == typeof(string)) field.SetValue(target, "");
                else if (type.IsArray) field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (!type.IsAbstract && !typeof(Object).IsAssignableFrom(type) &&
                         (type.IsDefined(typeof(SerializableAttribute)) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    field.SetValue(target, Activator.CreateInstance(type, true));
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out object mapped) ? mapped : obj;
                case UnityEngine.Events.UnityEventBase unityEvent:
                    return unityEvent.CopyFor(o => (Object)Remap(o, map));
                case string or ValueType:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
                case IDictionary dictionary when value.GetType().IsDefined(typeof(SerializableAttribute)):
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) dictionaryCopy[Remap(entry.Key, map)] = Remap(entry.Value, map);
                    return dictionaryCopy;
                default:
                    if (!value.GetType().IsDefined(typeof(SerializableAttribute))) return NotSerialized;
                    object copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, typeof(object), map);
                    return copy;
            }
        }

        #endregion

        #region Scenes

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= scenes.Count) throw new ArgumentException($"Scene {index} is not in the build list");
            pendingScene = index;
        }

        internal static AsyncOperation RequestLoadAsync(int index)
        {
            if (index < 0 || index >= scenes.Count) throw new ArgumentException($"Scene {index} is not in the build list");
            pendingAsyncScene = index;
            return pendingAsync = new AsyncOperation();
        }

        private static void LoadNow(int index)
        {
            foreach (GameObject root in roots.Where(r => !kept.Contains(r)).ToList()) DestroyNow(root);
            Build(scenes[index].build);
        }

        #endregion
    }

    public static class Time
    {
        /// <summary>
        /// The frame time is fixed at one sixtieth of a second, so the game clock advances the same
        /// amount every frame; in Unity, deltaTime is measured and varies from frame to frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame;

        internal bool Ready()
        {
            if (steppedFrame >= Time.frameCount) return false;
            return wait switch
            {
                WaitForSeconds => Time.time + 1e-4f >= resumeAt,
                AsyncOperation operation => operation.isDone,
                CustomYieldInstruction instruction => !instruction.keepWaiting,
                _ => true
            };
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Both names can be set here and start from fixed defaults; in Unity they are read-only
        /// values taken from the player settings.
        /// </summary>
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = "PulseParticalDesigner";

        /// <summary>Where Unity keeps a player's data on Linux.</summary>
        public static string persistentDataPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config))
                {
                    config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                }
                return Path.Combine(config, "unity3d", companyName, productName);
            }
        }

        /// <summary>
        /// The URL is only written to standard output; Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine($"OpenURL {url}");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        /// <summary>
        /// A name that is not in the build list gives index -1, so RequestLoad throws
        /// ArgumentException; Unity logs an error rather than throwing.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.RequestLoad(Engine.SceneIndex(sceneName));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.RequestLoadAsync(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestLoadAsync(Engine.SceneIndex(sceneName));
    }
}

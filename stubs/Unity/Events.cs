// Stand-in for the Unity engine's events (UnityEngine.Events) and for the editor's calls that add persistent
// listeners (UnityEditor.Events.UnityEventTools). Persistent listeners are what the editor saves with a scene
// or prefab: Instantiate copies them, pointing at the copy's own objects; runtime listeners are not copied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>A method on a target object, with a fixed argument or (null) the event's own.</summary>
        internal readonly List<(Object target, MethodInfo method, object[] arguments)> persistentCalls = new();

        internal void AddPersistent(Delegate call, object[] arguments) =>
            persistentCalls.Add(((Object)call.Target, call.Method, arguments));

        internal UnityEventBase CopyFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistentCalls.AddRange(persistentCalls.Select(c => (remap(c.target), c.method, c.arguments)));
            return copy;
        }

        protected void InvokePersistent(object[] eventArguments)
        {
            foreach (var call in persistentCalls.ToList())
            {
                if (call.target == null) continue;
                call.method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, call.arguments ?? eventArguments, null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new();

        /// <summary>
        /// Runtime listeners can only be added in this stub, whereas Unity's UnityEvent also has
        /// RemoveListener and RemoveAllListeners, so here a listener stays for the life of the
        /// event object.
        /// </summary>
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction listener in listeners.ToList()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new();

        /// <summary>
        /// As with UnityEvent above, this stub has no RemoveListener or RemoveAllListeners, which
        /// Unity's UnityEvent&lt;T0&gt; provides.
        /// </summary>
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> listener in listeners.ToList()) listener(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent(call, Array.Empty<object>());

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) => unityEvent.AddPersistent(call, null);

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call) => unityEvent.AddPersistent(call, Array.Empty<object>());

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) =>
            unityEvent.AddPersistent(call, new object[] { argument });
    }
}

// Stand-in for the Unity engine's input: the legacy Input class with KeyCode, and the Input System package
// (UnityEngine.InputSystem) with action maps, press and hold interactions and the mouse. The host feeds the
// keys, the pointer and the scroll through Engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new();
        private static readonly HashSet<KeyCode> down = new();
        internal static float scrollY;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool anyKeyDown => down.Count > 0;

        internal static void Press(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
        }

        internal static void EndFrame()
        {
            down.Clear();
            scrollY = 0;
        }

        internal static void Clear()
        {
            EndFrame();
            held.Clear();
            mousePosition = Vector3.zero;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new();

        /// <summary>Seconds a hold interaction waits before it is performed.</summary>
        private const float HoldTime = 0.4f;

        public struct CallbackContext
        {
            internal float value;
            /// <summary>
            /// ReadValue&lt;Vector2&gt; throws InvalidCastException in this stub, since
            /// Convert.ChangeType needs an IConvertible target, while Unity returns the value of a
            /// vector control.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => (TValue)Convert.ChangeType(value, typeof(TValue));
        }

        public readonly string name;
        private readonly InputActionType type;
        private readonly string binding;
        private readonly string interactions;
        private float lastValue;
        private float pressedAt;
        private bool holdPerformed;

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name, InputActionType type = default, string binding = null, string interactions = null)
        {
            this.name = name;
            this.type = type;
            this.binding = binding ?? "";
            this.interactions = interactions ?? "";
        }

        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            lastValue = 0;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            enabledActions.Remove(this);
        }

        /// <summary>Reads the bound control, e.g. &lt;Keyboard&gt;/w, &lt;Mouse&gt;/leftButton or &lt;Mouse&gt;/scroll/y.</summary>
        private float ReadControl()
        {
            string[] parts = binding.Split('/');
            string control = parts.Length > 1 ? parts[1] : "";
            switch (parts[0], control)
            {
                case ("<Mouse>", "leftButton"): return Input.GetKey(KeyCode.Mouse0) ? 1 : 0;
                case ("<Mouse>", "scroll"): return Input.scrollY;
                case ("<Mouse>", "position"): return parts[2] == "x" ? Input.mousePosition.x : Input.mousePosition.y;
                // Control names that are not KeyCode members, such as enter, make Enum.Parse throw
                // here, while Unity binds them.
                case ("<Keyboard>", _): return Input.GetKey(Enum.Parse<KeyCode>(control, true)) ? 1 : 0;
                // Other devices, such as a gamepad, always read 0 in this stub, unlike Unity.
                default: return 0;
            }
        }

        /// <summary>Called once a frame, before Update: fires performed and canceled as the control changes.</summary>
        internal void Process()
        {
            float value = ReadControl();
            float last = lastValue;
            lastValue = value;
            if (interactions.Contains("hold"))
            {
                if (value > 0 && last == 0)
                {
                    pressedAt = Time.time;
                    holdPerformed = false;
                }
                if (value > 0 && !holdPerformed && Time.time - pressedAt >= HoldTime - 1e-4f)
                {
                    holdPerformed = true;
                    performed?.Invoke(new CallbackContext { value = value });
                }
                if (value == 0 && last > 0) canceled?.Invoke(new CallbackContext { value = value });
            }
            else if (type == InputActionType.Button || interactions.Contains("press"))
            {
                // Release never fires canceled in this stub, while Unity cancels a button action
                // when it is released.
                if (value > 0 && last == 0) performed?.Invoke(new CallbackContext { value = value });
            }
            else if (value != last)
            {
                // A value action that falls back to 0 gets performed with 0 here, where Unity
                // fires canceled instead.
                performed?.Invoke(new CallbackContext { value = value });
            }
        }
    }

    public class InputActionMap
    {
        public readonly string name;
        private readonly List<InputAction> actions = new();

        public InputActionMap(string name = null) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null)
        {
            var action = new InputAction(name, type, binding, interactions);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    public class Vector2Control
    {
        public Vector2 ReadValue() => Input.mousePosition;
    }

    public class Mouse
    {
        /// <summary>
        /// Never null in this stub, while Unity gives null when no mouse is present.
        /// </summary>
        public static Mouse current { get; } = new();
        public readonly Vector2Control position = new();
    }
}

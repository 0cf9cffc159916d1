// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions and maps bound by
// path, the keyboard, mouse and touchscreen with their controls, and touch simulation. Presses
// come from the host between frames and are applied at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device { get; internal set; }
        public string path { get; internal set; }
        public override string ToString() => path;
    }

    public class InputDevice : InputControl { }

    public enum Key { Space, Escape, P }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out KeyControl k))
                {
                    string n = key.ToString();
                    keys[key] = k = new KeyControl { device = this, path = "<Keyboard>/" + char.ToLowerInvariant(n[0]) + n.Substring(1) };
                }
                return k;
            }
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton { get; }
        public Vector2Control position { get; } = new Vector2Control();
        public Mouse() { leftButton = new ButtonControl { device = this, path = "<Mouse>/leftButton" }; }
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; internal set; }
        public TouchControl primaryTouch { get; }
        public Touchscreen() { primaryTouch = new TouchControl(this); }
    }

    public enum InputActionType { Value, Button }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputControl control { get; internal set; }
        }

        internal readonly List<string> bindings = new List<string>();
        internal int firedFrame = -1;
        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null) { this.name = name; }

        public void Enable() { if (!enabled) { enabled = true; InputState.enabled.Add(this); } }
        public void Disable() { enabled = false; InputState.enabled.Remove(this); }

        internal void Fire(InputControl control)
        {
            firedFrame = Engine.frame;
            try
            {
                performed?.Invoke(new CallbackContext { control = control });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();
        /// <summary>
        /// The name argument is ignored in this stub, unlike Unity, where it becomes the name of
        /// the map.
        /// </summary>
        public InputActionMap(string name = null) { }
        public void Enable() { foreach (InputAction a in actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in actions) a.Disable(); }
        public InputAction FindAction(string actionName) => actions.FirstOrDefault(a => a.name == actionName);
    }

    public static class InputActionSetupExtensions
    {
        /// <summary>
        /// The type argument is ignored in this stub, so every action fires the same way, unlike
        /// Unity, where the type decides how the action's performed callback is raised.
        /// </summary>
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name);
            if (binding != null) action.bindings.Add(binding);
            map.actions.Add(action);
            return action;
        }

        public static void AddBinding(this InputAction action, string path) => action.bindings.Add(path);
    }

    /// <summary>Presses queued by the host, applied at the start of the next frame.</summary>
    internal static class InputState
    {
        internal static readonly List<InputAction> enabled = new List<InputAction>();
        private static readonly List<ButtonControl> pending = new List<ButtonControl>();

        internal static void Press(ButtonControl control)
        {
            pending.Add(control);
            if (control == Mouse.current.leftButton && EnhancedTouch.TouchSimulation.instance) pending.Add(Touchscreen.current.primaryTouch.press);
        }

        internal static void Process()
        {
            ButtonControl[] pressed = pending.ToArray();
            pending.Clear();
            foreach (ButtonControl control in pressed)
            {
                control.pressedFrame = Engine.frame;
                foreach (InputAction action in enabled.ToArray())
                {
                    if (action.enabled && action.firedFrame != Engine.frame && action.bindings.Contains(control.path)) action.Fire(control);
                }
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            enabled.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Touchscreen.current = null;
            EnhancedTouch.TouchSimulation.instance = false;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal int pressedFrame = -1;
        public bool wasPressedThisFrame => pressedFrame == Engine.frame;
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class TouchControl : InputControl
    {
        public ButtonControl press { get; }
        internal TouchControl(InputDevice device)
        {
            this.device = device;
            press = new ButtonControl { device = device, path = "<Touchscreen>/primaryTouch/press" };
        }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class TouchSimulation
    {
        internal static bool instance;

        /// <summary>From now on a mouse press also presses a (simulated) touchscreen.</summary>
        public static void Enable()
        {
            if (Touchscreen.current == null) Touchscreen.current = new Touchscreen();
            instance = true;
        }
    }
}

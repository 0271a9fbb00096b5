// Stand-in for Unity's Input System (UnityEngine.InputSystem: Keyboard and Mouse whose state the host sets,
// InputAction and InputActionMap with bindings by control path and the 2D-vector composite). Queued state
// changes are applied at the start of the next frame, before any Update, where enabled actions react to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class InputControl
    {
        public string path { get; internal set; }
    }

    public class ButtonControl : InputControl
    {
        internal int _pressFrame = -1;
        public bool isPressed { get; internal set; }
        public bool wasPressedThisFrame => _pressFrame == Time.frameCount;
    }

    public class AxisControl : InputControl
    {
        internal float _value;
        public float ReadValue() => _value;
    }

    public class Vector2Control : InputControl
    {
        public AxisControl x { get; } = new AxisControl();
        public AxisControl y { get; } = new AxisControl();
        public Vector2 ReadValue() => new Vector2(x._value, y._value);
        internal void Set(Vector2 v) { x._value = v.x; y._value = v.y; }
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        internal readonly Dictionary<string, InputControl> _controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        protected T Add<T>(string device, string name) where T : InputControl, new()
        {
            var c = new T { path = $"<{device}>/{name}" };
            _controls[name] = c;
            return c;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        public Keyboard()
        {
            // Only these keys exist here, so a path such as <Keyboard>/upArrow finds no control,
            // while Unity's keyboard has every key.
            foreach (string key in "abcdefghijklmnopqrstuvwxyz0123456789".Select(ch => ch.ToString())
                         .Concat(new[] { "space", "escape", "enter", "tab", "leftShift", "leftCtrl", "backspace" }))
                Add<ButtonControl>("Keyboard", key);
        }

        public ButtonControl this[string key] => (ButtonControl)_controls[key];
        public ButtonControl wKey => this["w"];
        public ButtonControl aKey => this["a"];
        public ButtonControl sKey => this["s"];
        public ButtonControl dKey => this["d"];
        public ButtonControl eKey => this["e"];
        public ButtonControl spaceKey => this["space"];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }

        public Mouse()
        {
            position = Add<Vector2Control>("Mouse", "position");
            scroll = Add<Vector2Control>("Mouse", "scroll");
            leftButton = Add<ButtonControl>("Mouse", "leftButton");
            rightButton = Add<ButtonControl>("Mouse", "rightButton");
        }
    }

    public static class InputSystem
    {
        private static readonly List<Action> _queue = new List<Action>();
        internal static readonly List<InputAction> _enabled = new List<InputAction>();

        /// <summary>A control by path, such as "&lt;Keyboard&gt;/w" or "&lt;Mouse&gt;/leftButton".</summary>
        public static InputControl FindControl(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            // Only <Keyboard> and <Mouse> are recognised here; other device layouts, wildcards and
            // usages give null, whereas Unity's path matching accepts them.
            InputDevice device = path.Substring(0, slash) switch { "<Keyboard>" => Keyboard.current, "<Mouse>" => Mouse.current, _ => null };
            return device != null && device._controls.TryGetValue(path.Substring(slash + 1), out InputControl c) ? c : null;
        }

        /// <summary>Queues a button's new state for the next frame (the host's part).</summary>
        public static void QueueButton(ButtonControl button, bool pressed) => _queue.Add(() =>
        {
            if (button.isPressed == pressed) return;
            button.isPressed = pressed;
            if (pressed) button._pressFrame = Time.frameCount;
            Notify(button);
        });

        /// <summary>
        /// Pointer and scroll changes notify no action, and ReadCurrent reads only buttons, so an
        /// action bound to &lt;Mouse&gt;/position never fires here, unlike in Unity.
        /// </summary>
        public static void QueuePointer(Vector2 position) => _queue.Add(() => Mouse.current.position.Set(position));

        /// <summary>A scroll lasts for the one frame it is applied in.</summary>
        public static void QueueScroll(float dy) => _queue.Add(() => Mouse.current.scroll.Set(new Vector2(0, dy)));

        private static void Notify(InputControl control)
        {
            foreach (InputAction action in _enabled.ToArray())
                if (action.enabled && action.IsBoundTo(control)) action.Evaluate();
        }

        internal static void ProcessEvents()
        {
            Action[] events = _queue.ToArray();
            _queue.Clear();
            foreach (Action e in events) e();
        }

        internal static void EndFrame() => Mouse.current.scroll.Set(Vector2.zero);

        internal static void Reset()
        {
            _queue.Clear();
            _enabled.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }
    }

    public enum InputActionType { Value, Button }

    public class InputAction : IDisposable
    {
        public struct CallbackContext
        {
            internal object _value;
            public T ReadValue<T>() where T : struct => _value is T v ? v : default;
        }

        public sealed class CompositeSyntax
        {
            internal readonly Dictionary<string, string> _parts = new Dictionary<string, string>();
            public CompositeSyntax With(string name, string binding)
            {
                _parts[name.ToLowerInvariant()] = binding;
                return this;
            }
        }

        private readonly List<string> _bindings = new List<string>();
        private readonly List<CompositeSyntax> _composites = new List<CompositeSyntax>();
        private object _value;
        private bool _inProgress;

        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Button)
        {
            // The name is ignored, so this action has no name, unlike Unity's InputAction.
            this.type = type;
        }

        public void AddBinding(string path) => _bindings.Add(path);

        /// <summary>Only the "2DVector" composite: Up, Down, Left and Right parts.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var syntax = new CompositeSyntax();
            _composites.Add(syntax);
            return syntax;
        }

        /// <summary>
        /// Binding paths are compared with the control's path exactly and with case, so
        /// &lt;keyboard&gt;/W finds the key yet never triggers the action; Unity matches paths
        /// ignoring case.
        /// </summary>
        internal bool IsBoundTo(InputControl control) =>
            _bindings.Contains(control.path) || _composites.Any(c => c._parts.ContainsValue(control.path));

        private static bool Pressed(string path) => InputSystem.FindControl(path) is ButtonControl b && b.isPressed;

        private object ReadCurrent()
        {
            foreach (CompositeSyntax c in _composites)
            {
                float Part(string p) => c._parts.TryGetValue(p, out string path) && Pressed(path) ? 1f : 0f;
                var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                if (v != Vector2.zero) return v.normalized;
            }
            if (_composites.Count > 0) return Vector2.zero;
            return _bindings.Any(Pressed) ? 1f : 0f;
        }

        private bool IsActuated(object v) => v is Vector2 vec ? vec != Vector2.zero : v is float f && f > 0f;

        /// <summary>Started and performed on actuation, performed again on each new value, canceled on release.</summary>
        internal void Evaluate()
        {
            object v = ReadCurrent();
            var ctx = new CallbackContext { _value = v };
            if (IsActuated(v))
            {
                bool changed = !Equals(v, _value);
                _value = v;
                if (!_inProgress)
                {
                    _inProgress = true;
                    started?.Invoke(ctx);
                    performed?.Invoke(ctx);
                }
                else if (changed && type == InputActionType.Value) performed?.Invoke(ctx);
            }
            else if (_inProgress)
            {
                _inProgress = false;
                _value = v;
                canceled?.Invoke(ctx);
            }
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem._enabled.Add(this);
            // Value actions check the controls' current state when enabled, as Unity's do.
            if (type == InputActionType.Value) Evaluate();
        }

        /// <summary>Disabling an action in progress cancels it.</summary>
        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputSystem._enabled.Remove(this);
            if (!_inProgress) return;
            _inProgress = false;
            _value = null;
            canceled?.Invoke(new CallbackContext { _value = _composites.Count > 0 ? Vector2.zero : 0f });
        }

        public void Dispose()
        {
            Disable();
            started = performed = canceled = null;
        }
    }

    public class InputActionMap : IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();
        /// <summary>
        /// The name is ignored and actions cannot be found by name here, unlike Unity's
        /// InputActionMap.
        /// </summary>
        public InputActionMap(string name) { }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Button, string binding = null)
        {
            var action = new InputAction(name, type);
            if (binding != null) action.AddBinding(binding);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());
        public void Disable() => _actions.ForEach(a => a.Disable());
        public void Dispose() => _actions.ForEach(a => a.Dispose());
    }
}

// Stand-in for the Input System's InputAction, its callback context and bindings: the host feeds values and the events fire as a key or stick would raise them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    [Serializable]
    public struct InputBinding
    {
        /// <summary>
        /// No flags are defined here, unlike the Input System's enum, which names several options
        /// for building a binding's display string.
        /// </summary>
        [Flags] public enum DisplayStringOptions { }

        public string name;
        public string path;
        public string overridePath;
        public string groups;
        public string action;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectivePath => overridePath ?? path;
    }

    public class InputAction
    {
        private readonly List<InputBinding> _bindings = new List<InputBinding>();
        private object _value;
        private InputControl _pressedControl;
        private InputActionPhase _phase = InputActionPhase.Waiting;

        /// <summary>
        /// The constructor is internal, so actions are made only through InputActionMap.AddAction,
        /// unlike the Input System, whose InputAction has a public constructor that takes a binding
        /// path as its third argument.
        /// </summary>
        internal InputAction(string name, InputActionType type = InputActionType.Value, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
        }

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => _bindings;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable() => enabled = true;

        /// <summary>Disabling an action that is in progress cancels it, as in the Input System.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (_phase == InputActionPhase.Started || _phase == InputActionPhase.Performed)
                Raise(canceled, InputActionPhase.Canceled);
            _phase = InputActionPhase.Waiting;
            enabled = false;
        }

        public T ReadValue<T>() => enabled ? Convert<T>(_value) : default;

        /// <summary>Host: feeds a value (a button gives 1) and raises started and performed if enabled. Fed again while held, a button
        /// performs no more and a value action performs only when its value changes.</summary>
        public void Press(object value = null)
        {
            object last = _value;
            _value = value ?? 1f;
            _pressedControl = InputSystem.PressControl(this, _value);
            if (!enabled) return;
            bool waiting = _phase != InputActionPhase.Started && _phase != InputActionPhase.Performed;
            if (waiting)
                Raise(started, InputActionPhase.Started);
            if (enabled && (waiting || (type != InputActionType.Button && !Equals(last, _value)))) Raise(performed, InputActionPhase.Performed);
        }

        /// <summary>Host: drops the value back to its default and raises canceled if the action was in progress.</summary>
        public void Release()
        {
            _value = null;
            InputSystem.ReleaseControl(_pressedControl);
            _pressedControl = null;
            if (!enabled || (_phase != InputActionPhase.Started && _phase != InputActionPhase.Performed)) return;
            Raise(canceled, InputActionPhase.Canceled);
            _phase = InputActionPhase.Waiting;
        }

        private void Raise(Action<CallbackContext> handlers, InputActionPhase phase)
        {
            _phase = phase;
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(new CallbackContext(this, phase)); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static T Convert<T>(object v)
        {
            if (v == null) return default;
            if (v is T t) return t;
            // A scalar read as a Vector2 becomes (0, value), and a Vector2 read as a scalar gives
            // its y, so that a key can drive a stick action and a stick can drive an axis. The
            // Input System instead throws when the requested type does not match the control's
            // value type.
            if (typeof(T) == typeof(Vector2)) return (T)(object)new Vector2(0f, System.Convert.ToSingle(v));
            if (v is Vector2 w) v = w.y;
            return (T)System.Convert.ChangeType(v, typeof(T));
        }

        // Setup, as the generated class builds its asset.
        public InputAction AddBinding(string path, string groups = null)
        {
            _bindings.Add(new InputBinding { path = path, groups = groups, action = name });
            return this;
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            _bindings.Add(new InputBinding { name = composite, path = composite, action = name, isComposite = true });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction _action;
            internal CompositeSyntax(InputAction action) { _action = action; }

            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                _action._bindings.Add(new InputBinding { name = name, path = binding, groups = groups, action = _action.name, isPartOfComposite = true });
                return this;
            }
        }

        // Overrides and display strings.
        public void ApplyBindingOverride(int bindingIndex, string path) => SetOverride(bindingIndex, path);

        public void RemoveBindingOverride(int bindingIndex) => SetOverride(bindingIndex, null);

        private void SetOverride(int i, string path)
        {
            var b = _bindings[i];
            b.overridePath = path;
            _bindings[i] = b;
        }

        public string GetBindingDisplayString(int bindingIndex) => GetBindingDisplayString(bindingIndex, out _, out _);

        /// <summary>Display name of the bound control; out: the binding's device layout ("Keyboard", "Gamepad", "Mouse") and the control path under it.</summary>
        public string GetBindingDisplayString(int bindingIndex, out string deviceLayoutName, out string controlPath)
        {
            deviceLayoutName = controlPath = null;
            if (bindingIndex < 0 || bindingIndex >= _bindings.Count) return string.Empty;
            if (_bindings[bindingIndex].isComposite)
            {
                var parts = new List<string>();
                for (int i = bindingIndex + 1; i < _bindings.Count && _bindings[i].isPartOfComposite; i++)
                    parts.Add(GetBindingDisplayString(i));
                return string.Join("/", parts);
            }
            ControlPaths.Split(_bindings[bindingIndex].effectivePath, out deviceLayoutName, out controlPath);
            return ControlPaths.DisplayName(controlPath);
        }

        public InputActionRebindingExtensions.RebindingOperation PerformInteractiveRebinding(int bindingIndex = -1)
            => new InputActionRebindingExtensions.RebindingOperation(this, bindingIndex);

        public struct CallbackContext
        {
            private readonly InputAction _action;
            private readonly InputActionPhase _phase;

            internal CallbackContext(InputAction action, InputActionPhase phase) { _action = action; _phase = phase; }

            public InputAction action => _action;
            public bool started => _phase == InputActionPhase.Started;
            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;
            public T ReadValue<T>() => _action == null ? default : _action.ReadValue<T>();
        }
    }
}

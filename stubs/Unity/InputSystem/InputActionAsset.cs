// Stand-in for the Input System's action maps, action assets and action references: named lookups (case-insensitive) and enabling.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        /// <summary>
        /// Maps are made only through InputActionAsset.AddActionMap here, unlike the Input System,
        /// whose InputActionMap has a public constructor.
        /// </summary>
        internal InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => _actions;

        public InputAction FindAction(string actionName) =>
            _actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable() { foreach (var a in _actions) a.Enable(); }

        public void Disable() { foreach (var a in _actions) a.Disable(); }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string expectedControlLayout = null)
        {
            var action = new InputAction(name, type, expectedControlLayout) { actionMap = this };
            _actions.Add(action);
            return action;
        }
    }

    public class InputActionAsset
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        /// <summary>
        /// Every asset made here joins the list that InputSystem.Press and Release search. It is a
        /// plain object made with new, unlike the Input System's asset, which is a
        /// ScriptableObject.
        /// </summary>
        public InputActionAsset() { InputSystem.assets.Add(this); }

        public InputActionMap FindActionMap(string mapName) =>
            _maps.Find(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));

        /// <summary>"Map/Action", or "Action" searched map by map in order.</summary>
        public InputAction FindAction(string actionName)
        {
            int slash = actionName.IndexOf('/');
            if (slash >= 0) return FindActionMap(actionName.Substring(0, slash))?.FindAction(actionName.Substring(slash + 1));
            foreach (var m in _maps)
            {
                var a = m.FindAction(actionName);
                if (a != null) return a;
            }
            return null;
        }

        public void Enable() { foreach (var m in _maps) m.Enable(); }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            _maps.Add(map);
            return map;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public InputActionAsset asset => action?.actionMap?.asset;

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;

        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            return r;
        }
    }
}

// Stand-in for the Input System's static entry point: device list and changes, plus the host's ways to feed actions, complete rebinds and plug in devices.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected }

    public static class InputSystem
    {
        internal static readonly List<InputActionAsset> assets = new List<InputActionAsset>();
        internal static readonly List<InputDevice> deviceList = new List<InputDevice>();

        static InputSystem()
        {
            deviceList.Add(new Keyboard());
            deviceList.Add(new Mouse());
        }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>Host: plugs in a new device (e.g. a Gamepad or DualShockGamepad), which becomes current.</summary>
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T();
            deviceList.Add(d);
            onDeviceChange?.Invoke(d, InputDeviceChange.Added);
            return d;
        }

        /// <summary>Host: plugs a device back in after RemoveDevice.</summary>
        public static void AddDevice(InputDevice device)
        {
            if (deviceList.Contains(device)) return;
            deviceList.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Reconnected);
        }

        /// <summary>Host: unplugs a device.</summary>
        public static void RemoveDevice(InputDevice device)
        {
            if (!deviceList.Remove(device)) return;
            onDeviceChange?.Invoke(device, InputDeviceChange.Disconnected);
        }

        /// <summary>Host: presses "Map/Action" in every asset (null value = a button's 1). Returns how many enabled actions fired.</summary>
        public static int Press(string mapSlashAction, object value = null) => ForEach(mapSlashAction, a => a.Press(value));

        /// <summary>Host: releases "Map/Action" everywhere. Returns how many enabled actions it found.</summary>
        public static int Release(string mapSlashAction) => ForEach(mapSlashAction, a => a.Release());

        private static int ForEach(string path, Action<InputAction> act)
        {
            int n = 0;
            foreach (var asset in assets.ToArray())
            {
                var a = asset.FindAction(path);
                if (a == null) continue;
                if (a.enabled) n++;
                act(a);
            }
            return n;
        }

        /// <summary>Host: hands a control path such as "&lt;Keyboard&gt;/f" to the waiting interactive rebind. False when none waits or the path is excluded.</summary>
        public static bool CompletePendingRebind(string path) =>
            InputActionRebindingExtensions.RebindingOperation.Pending?.Offer(path) ?? false;

        // The control a press holds down: the first binding on a present gamepad if there is one, else on keyboard or mouse.
        internal static InputControl PressControl(InputAction action, object value)
        {
            bool pad = Gamepad.current != null;
            foreach (var b in action.bindings)
            {
                if (b.isComposite) continue;
                ControlPaths.Split(b.effectivePath, out var layout, out var control);
                var device = deviceList.Find(d => d is Gamepad == pad && d.IsLayout(layout));
                if (device == null || control == null) continue;
                var c = device.GetControl(control);
                if (c is ButtonControl button) button.isPressed = true;
                if (c is StickControl stick) stick.value = InputAction.Convert<Vector2>(value);
                return c;
            }
            return null;
        }

        internal static void ReleaseControl(InputControl c)
        {
            if (c is ButtonControl button) button.isPressed = false;
            if (c is StickControl stick) stick.value = Vector2.zero;
        }
    }

    internal static class ControlPaths
    {
        public static void Split(string path, out string layout, out string control)
        {
            layout = control = null;
            if (string.IsNullOrEmpty(path) || path[0] != '<') return;
            int end = path.IndexOf('>');
            if (end < 0) return;
            layout = path.Substring(1, end - 1);
            if (end + 2 <= path.Length) control = path.Substring(end + 2);
        }

        private static readonly Dictionary<string, string> Short = new Dictionary<string, string>
        {
            ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB",
            ["buttonSouth"] = "A", ["buttonEast"] = "B", ["buttonWest"] = "X", ["buttonNorth"] = "Y",
            ["leftShoulder"] = "LB", ["rightShoulder"] = "RB", ["leftTrigger"] = "LT", ["rightTrigger"] = "RT",
            ["leftShift"] = "Shift", ["leftAlt"] = "Alt", ["leftCtrl"] = "Ctrl", ["escape"] = "Esc",
            ["upArrow"] = "Up", ["downArrow"] = "Down", ["leftArrow"] = "Left", ["rightArrow"] = "Right",
            ["anyKey"] = "Any Key", ["backquote"] = "`",
        };

        public static string DisplayName(string control)
        {
            if (string.IsNullOrEmpty(control)) return string.Empty;
            if (Short.TryGetValue(control, out var s)) return s;
            return char.ToUpperInvariant(control[0]) + control.Substring(1);
        }
    }
}

// Stand-in for the Input System's devices and controls: a keyboard and a mouse always present, gamepads only when the host adds them; controls hold the pressed state the host's presses set; warping the cursor moves the mouse that Input reads.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }
        public bool synthetic { get; internal set; }
    }

    public class InputDevice : InputControl
    {
        private readonly List<InputControl> _controls = new List<InputControl>();

        public InputDevice() { name = GetType().Name; }

        public IReadOnlyList<InputControl> allControls => _controls;

        internal bool IsLayout(string layout)
        {
            for (var t = GetType(); t != typeof(InputDevice); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        // Controls are made on first use: sticks, the mouse's pointer values, and buttons for the rest.
        internal InputControl GetControl(string path)
        {
            string n = path.Split('/')[0];
            var c = _controls.Find(x => x.name == n);
            if (c != null) return c;
            c = n.EndsWith("Stick") ? new StickControl()
                : this is Mouse && (n == "position" || n == "delta" || n == "scroll") ? new InputControl()
                : new ButtonControl { synthetic = n == "anyKey" };
            c.name = n;
            _controls.Add(c);
            return c;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => (Keyboard)InputSystem.deviceList.Find(d => d is Keyboard);
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => (Mouse)InputSystem.deviceList.Find(d => d is Mouse);

        public void WarpCursorPosition(Vector2 position) => Input.MoveMouse(position);
    }

    public class Joystick : InputDevice { }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => (Gamepad)InputSystem.deviceList.FindLast(d => d is Gamepad);

        public static IReadOnlyList<Gamepad> all => InputSystem.deviceList.FindAll(d => d is Gamepad).ConvertAll(d => (Gamepad)d);

        public void SetMotorSpeeds(float lowFrequency, float highFrequency) { }
        public void PauseHaptics() { }
        public void ResumeHaptics() { }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        public void SetLightBarColor(Color color) { }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        public bool isPressed { get; internal set; }
    }

    public class StickControl : InputControl
    {
        public Vector2 value { get; internal set; }
    }
}

// Stand-in for Unity's Input System devices and controls (UnityEngine.InputSystem: InputSystem,
// InputSettings, InputDevice, InputControl, Pointer, Mouse, Keyboard, Gamepad, Key, and the
// .Controls, .DualShock, .XInput and .Switch device types). No device is connected unless a test
// or the start program adds one; a control reads as not pressed unless it is set.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only these keys exist here, unlike the Input System's Key enum, which has a member for every
    /// key and gives these keys other numeric values.
    /// </summary>
    public enum Key
    {
        None,
        Enter,
        Tab,
        Escape,
        F3,
        F5,
        F7,
        F9,
    }

    public class InputControl
    {
        public string name { get; set; }
        public string displayName { get; set; }
        public string path { get; set; }
        public InputDevice device { get; set; }

        public override string ToString()
        {
            return path ?? name;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue value { get; set; }

        public TValue ReadValue()
        {
            return value;
        }
    }

    public class InputDevice : InputControl
    {
        public InputDevice()
        {
            device = this;
        }

        public int deviceId { get; set; }
        public bool added { get; set; }
        public bool enabled { get; set; } = true;
        public string layout { get; set; }

        public virtual void MakeCurrent() { }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }

        public override void MakeCurrent()
        {
            current = this;
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; internal set; }

        public KeyControl this[Key key]
        {
            get
            {
                // Key controls are made on first use here, Key.None included, and their path has
                // the form of a binding path; the Input System's keyboard holds every key from the
                // start and throws ArgumentOutOfRangeException for Key.None.
                if (!m_Keys.TryGetValue(key, out KeyControl control))
                {
                    string keyName = key.ToString();
                    control = new KeyControl { keyCode = key, name = keyName, path = "<Keyboard>/" + char.ToLowerInvariant(keyName[0]) + keyName.Substring(1), device = this };
                    m_Keys.Add(key, control);
                }
                return control;
            }
        }

        public KeyControl f3Key { get { return this[Key.F3]; } }
        public KeyControl f5Key { get { return this[Key.F5]; } }
        public KeyControl f7Key { get { return this[Key.F7]; } }
        public KeyControl f9Key { get { return this[Key.F9]; } }

        public override void MakeCurrent()
        {
            current = this;
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }

        public override void MakeCurrent()
        {
            current = this;
        }
    }

    public class InputSettings : ScriptableObject
    {
    }

    /// <summary>The connected devices: those a test or the start program added.</summary>
    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static InputSettings s_Settings;

        public static IReadOnlyList<InputDevice> devices { get { return s_Devices; } }

        public static InputSettings settings
        {
            get
            {
                if (s_Settings == null)
                {
                    s_Settings = ScriptableObject.CreateInstance<InputSettings>();
                }
                return s_Settings;
            }
            set { s_Settings = value; }
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            TDevice device = new TDevice { name = name ?? typeof(TDevice).Name, added = true, deviceId = s_Devices.Count + 1 };
            s_Devices.Add(device);
            device.MakeCurrent();
            return device;
        }

        /// <summary>
        /// Does nothing here; the Input System drops the devices it keeps as disconnected.
        /// </summary>
        public static void FlushDisconnectedDevices() { }

        /// <summary>
        /// Disconnects the added devices: the next start (a test's) finds none connected, and none is current (a former
        /// test's mouse pointed on).
        /// </summary>
        public static void Reset()
        {
            s_Devices.Clear();
            Mouse.current = null;
            Keyboard.current = null;
            Gamepad.current = null;
        }

        /// <summary>Runs one input update: the buttons' this-frame edges move on by one frame.</summary>
        public static void Update()
        {
            // Only moves the frame count on here; the Input System's update also processes the
            // queued input events.
            ButtonControl.AdvanceFrame();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        private static int s_UpdateCount;
        private int m_PressedUpdate = -1;

        internal static void AdvanceFrame()
        {
            s_UpdateCount++;
        }

        public bool isPressed { get { return value >= 0.5f; } }

        public bool wasPressedThisFrame { get { return m_PressedUpdate == s_UpdateCount; } }

        /// <summary>Presses or releases the button in the current update.</summary>
        public void SetPressed(bool pressed)
        {
            if (pressed == isPressed)
            {
                return;
            }
            value = pressed ? 1f : 0f;
            if (pressed)
            {
                m_PressedUpdate = s_UpdateCount;
                InputActionRebindingExtensions.RebindingOperation.OnButtonPressed(this);
            }
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        public static new DualShockGamepad current { get; private set; }

        public Color lightBarColor { get; private set; }

        public void SetLightBarColor(Color color)
        {
            lightBarColor = color;
        }

        public override void MakeCurrent()
        {
            base.MakeCurrent();
            current = this;
        }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
    }
}

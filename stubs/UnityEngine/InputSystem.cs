// Stand-in for the Input System gamepad (Unity engine), written for the mods in this repo: buttons the host presses, read per frame.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public struct InputDeviceDescription
    {
        public string product, interfaceName;
    }

    public class Gamepad
    {
        /// <summary>
        /// current can be set by the host in this stub; in the Input System it is read-only and the
        /// system sets it when a gamepad is added or used.
        /// </summary>
        public static Gamepad current { get; set; }
        public InputDeviceDescription description;
        public DpadControl dpad = new DpadControl();
        public ButtonControl buttonSouth = new ButtonControl(), buttonEast = new ButtonControl(), buttonWest = new ButtonControl(), buttonNorth = new ButtonControl(),
            leftShoulder = new ButtonControl(), rightShoulder = new ButtonControl(), leftTrigger = new ButtonControl(), rightTrigger = new ButtonControl(),
            leftStickButton = new ButtonControl(), rightStickButton = new ButtonControl(), startButton = new ButtonControl(), selectButton = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        static readonly List<ButtonControl> all = new List<ButtonControl>();
        bool now, last;

        public ButtonControl() => all.Add(this);
        public bool isPressed => now;
        public bool wasPressedThisFrame => now && !last;
        public bool wasReleasedThisFrame => !now && last;
        public void SetPressed(bool pressed) => now = pressed;

        internal static void Roll()
        {
            foreach (var b in all) b.last = b.now;
        }
    }

    public class DpadControl
    {
        public ButtonControl up = new ButtonControl(), down = new ButtonControl(), left = new ButtonControl(), right = new ButtonControl();
    }
}

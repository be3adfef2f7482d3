using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.DualShock;

namespace FenreNix.KeyBindings;

/// <summary>
/// Controller buttons, read from the Input System's current gamepad.
/// </summary>
internal static class GamepadInput
{
    /// <summary>Buttons that can be bound, in the order offered by the tab.</summary>
    public static readonly GamepadButton[] Bindable = ((GamepadButton[])Enum.GetValues(typeof(GamepadButton)))
        .Where(b => b != GamepadButton.None)
        .ToArray();

    /// <summary>Most buttons kept in one binding; anything past this is dropped from the chord.</summary>
    public const int MaxChord = 3;

    public static bool IsDown(GamepadButton button) { var b = Control(button); return b != null && b.wasPressedThisFrame; }
    public static bool IsPressed(GamepadButton button) { var b = Control(button); return b != null && b.isPressed; }
    public static bool IsUp(GamepadButton button) { var b = Control(button); return b != null && b.wasReleasedThisFrame; }

    /// <summary>
    /// A chord fires once every button is held and the last one comes down, so the buttons may be pressed in any
    /// order. An empty chord never fires.
    /// </summary>
    public static bool IsDown(IReadOnlyList<GamepadButton> chord)
    {
        // The whole chord must be held first; a single button going down alone does not fire a
        // two-button chord.
        if (!IsPressed(chord)) return false;
        // Any button going down this frame completes the chord, which is what lets the buttons
        // come down in any order.
        foreach (var button in chord)
            if (IsDown(button)) return true;
        return false;
    }

    public static bool IsPressed(IReadOnlyList<GamepadButton> chord)
    {
        if (chord == null || chord.Count == 0) return false;
        foreach (var button in chord)
            if (!IsPressed(button)) return false;
        return true;
    }

    /// <summary>
    /// A chord ends once it has been held and any one of its buttons comes up.
    /// </summary>
    public static bool IsUp(IReadOnlyList<GamepadButton> chord)
    {
        if (chord == null || chord.Count == 0) return false;
        // Every button must be either released this frame or still held; a button already up
        // before this frame means the chord was not held, so nothing ends.
        var ended = false;
        foreach (var button in chord)
        {
            if (IsUp(button)) ended = true;
            else if (!IsPressed(button)) return false;
        }
        return ended;
    }

    /// <summary>Every bindable button held right now, in tab order, never more than a chord's worth.</summary>
    public static List<GamepadButton> HeldNow() => Bindable.Where(IsPressed).Take(MaxChord).ToList();

    /// <summary>"View + D-pad Down", in the chord's order.</summary>
    public static string Name(IReadOnlyList<GamepadButton> chord) =>
        chord == null || chord.Count == 0 ? "-" : string.Join(" + ", chord.Select(Name));

    /// <summary>The first bindable button that went down this frame, or None.</summary>
    public static GamepadButton PressedThisFrame()
    {
        foreach (var button in Bindable)
            if (IsDown(button)) return button;
        return GamepadButton.None;
    }

    /// <summary>The button's name as printed on the controller the player has plugged in.</summary>
    public static string Name(GamepadButton button)
    {
        // None is kept out of the switch so it shows the same "-" as an empty chord.
        if (button == GamepadButton.None) return "-";
        var family = CurrentFamily();
        var playStation = family == Family.PlayStation;
        var nintendo = family == Family.Nintendo;

        switch (button)
        {
            case GamepadButton.DPadUp: return "D-pad Up";
            case GamepadButton.DPadDown: return "D-pad Down";
            case GamepadButton.DPadLeft: return "D-pad Left";
            case GamepadButton.DPadRight: return "D-pad Right";

            case GamepadButton.ButtonSouth: return playStation ? "Cross" : nintendo ? "B" : "A";
            case GamepadButton.ButtonEast: return playStation ? "Circle" : nintendo ? "A" : "B";
            case GamepadButton.ButtonWest: return playStation ? "Square" : nintendo ? "Y" : "X";
            case GamepadButton.ButtonNorth: return playStation ? "Triangle" : nintendo ? "X" : "Y";

            case GamepadButton.LeftShoulder: return playStation ? "L1" : nintendo ? "L" : "LB";
            case GamepadButton.RightShoulder: return playStation ? "R1" : nintendo ? "R" : "RB";
            case GamepadButton.LeftTrigger: return playStation ? "L2" : nintendo ? "ZL" : "LT";
            case GamepadButton.RightTrigger: return playStation ? "R2" : nintendo ? "ZR" : "RT";

            case GamepadButton.LeftStickButton: return playStation ? "L3" : "Left Stick";
            case GamepadButton.RightStickButton: return playStation ? "R3" : "Right Stick";

            case GamepadButton.Start: return playStation ? "Options" : nintendo ? "+" : "Menu";
            case GamepadButton.Select: return playStation ? "Share" : nintendo ? "-" : "View";
        }
        // A value not listed above shows its enum name.
        return button.ToString();
    }

    internal enum Family { Xbox, PlayStation, Nintendo }

    /// <summary>
    /// Which controller the labels should describe. The configured layout first, then the game's own guess,
    /// then the attached device as Unity reports it.
    /// </summary>
    static Family CurrentFamily()
    {
        // Any other configured value, including "Auto", falls through to detection.
        var configured = KeyBindingsPlugin.ControllerLayout?.Value;
        if (configured == "Xbox") return Family.Xbox;
        if (configured == "PlayStation") return Family.PlayStation;
        if (configured == "Nintendo") return Family.Nintendo;

        // The game's own detector may not be ready or may throw; any failure falls back to what
        // Unity reports.
        try
        {
            switch (GameGamepadType())
            {
                case "DualShock":
                case "DualSense":
                    return Family.PlayStation;
                case "SwitchPro":
                case "JoyCon":
                case "JoyCon2Mouse":
                    return Family.Nintendo;
            }
        }
        catch (Exception) { }

        var pad = Gamepad.current;
        // With no gamepad attached the labels default to Xbox names.
        if (pad == null) return Family.Xbox;
        if (pad is DualShockGamepad) return Family.PlayStation;

        // Class name and product are joined so either can match, e.g. "XInputControllerWindows
        // Xbox Controller".
        return FamilyFromName(pad.GetType().Name + " " + pad.description.product);
    }

    internal static Family FamilyFromName(string name)
    {
        var text = (name ?? "").ToLowerInvariant();
        // Xbox is tested first, so a name containing both "xbox" and "switch" counts as Xbox; no
        // match also gives Xbox.
        if (text.Contains("xbox") || text.Contains("xinput")) return Family.Xbox;
        if (text.Contains("dualshock") || text.Contains("dualsense") || text.Contains("playstation") ||
            text.Contains("ps3") || text.Contains("ps4") || text.Contains("ps5") ||
            text.Contains("wireless controller") || text.Contains("sony")) return Family.PlayStation;
        if (text.Contains("switch") || text.Contains("pro controller") || text.Contains("joy-con") ||
            text.Contains("joycon") || text.Contains("nintendo")) return Family.Nintendo;
        return Family.Xbox;
    }

    /// <summary>What both detectors said.</summary>
    public static string Describe()
    {
        string game;
        try { game = GameGamepadType() ?? "none"; }
        catch (Exception) { game = "unavailable"; }

        var pad = Gamepad.current;
        return "game: " + game + "; Unity: " + (pad == null
            ? "no gamepad"
            : pad.GetType().Name + " / " + pad.description.product + " / " + pad.description.interfaceName);
    }

    /// <summary>
    /// The controller type the game reports as connected, or null while the game's input is not set up.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static string GameGamepadType()
    {
        var zInput = ZInput.instance;
        if (zInput == null) return null;
        var definition = zInput.m_definition;
        if (definition == null) return null;
        return definition.GetConnectedGamepadType().ToString();
    }

    static ButtonControl Control(GamepadButton button)
    {
        var pad = Gamepad.current;
        if (pad == null) return null;
        switch (button)
        {
            case GamepadButton.DPadUp: return pad.dpad.up;
            case GamepadButton.DPadDown: return pad.dpad.down;
            case GamepadButton.DPadLeft: return pad.dpad.left;
            case GamepadButton.DPadRight: return pad.dpad.right;
            case GamepadButton.ButtonSouth: return pad.buttonSouth;
            case GamepadButton.ButtonEast: return pad.buttonEast;
            case GamepadButton.ButtonWest: return pad.buttonWest;
            case GamepadButton.ButtonNorth: return pad.buttonNorth;
            case GamepadButton.LeftShoulder: return pad.leftShoulder;
            case GamepadButton.RightShoulder: return pad.rightShoulder;
            case GamepadButton.LeftTrigger: return pad.leftTrigger;
            case GamepadButton.RightTrigger: return pad.rightTrigger;
            case GamepadButton.LeftStickButton: return pad.leftStickButton;
            case GamepadButton.RightStickButton: return pad.rightStickButton;
            case GamepadButton.Start: return pad.startButton;
            case GamepadButton.Select: return pad.selectButton;
        }
        // No control for this value, or no gamepad, reads as never pressed in every query.
        return null;
    }
}

/*
 * Turns Unity key codes and BepInEx keyboard shortcuts into the short labels shown in the tab. A
 * table covers keys whose enum names read poorly, and a naming rule handles the rest.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;

namespace FenreNix.KeyBindings;

internal static class KeyNames
{
    /// <summary>Shown for a key that is not bound.</summary>
    public const string Unbound = "-";

    /// <summary>"Ctrl + B", a modified key as shown in the tab.</summary>
    public static string Format(KeyboardShortcut shortcut)
    {
        if (shortcut.MainKey == KeyCode.None) return Unbound;
        // Modifiers come first, in the shortcut's own order, then the main key, all joined by " +
        // ". For example, LeftControl with B gives "Ctrl + B".
        var parts = shortcut.Modifiers.Select(Friendly).Concat(new[] { Friendly(shortcut.MainKey) });
        return string.Join(" + ", parts);
    }

    public static string Friendly(KeyCode key)
    {
        switch (key)
        {
            case KeyCode.LeftControl: return "Ctrl";
            case KeyCode.RightControl: return "Right Ctrl";
            case KeyCode.LeftShift: return "Shift";
            case KeyCode.RightShift: return "Right Shift";
            case KeyCode.LeftAlt: return "Alt";
            case KeyCode.RightAlt: return "Right Alt";
            case KeyCode.Mouse0: return "Left Mouse";
            case KeyCode.Mouse1: return "Right Mouse";
            case KeyCode.Mouse2: return "Middle Mouse";
            case KeyCode.Mouse3: return "Mouse 4";
            case KeyCode.Mouse4: return "Mouse 5";
            case KeyCode.Mouse5: return "Mouse 6";
            case KeyCode.Mouse6: return "Mouse 7";
            case KeyCode.Return: return "Enter";
            case KeyCode.UpArrow: return "Up";
            case KeyCode.DownArrow: return "Down";
            case KeyCode.LeftArrow: return "Left";
            case KeyCode.RightArrow: return "Right";
            case KeyCode.BackQuote: return "`";
        }

        // Fallback for keys not in the table. Alpha5 gives "5" and Keypad7 gives "Num 7".
        var name = key.ToString();
        if (name.StartsWith("Alpha")) return name.Substring(5);
        if (name.StartsWith("Keypad")) return "Num " + name.Substring(6);
        // Inserts a space wherever a lowercase letter or digit is followed by a capital, so
        // PageDown becomes "Page Down". Names with no such boundary, like Space or F12, are
        // returned unchanged.
        return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
    }
}

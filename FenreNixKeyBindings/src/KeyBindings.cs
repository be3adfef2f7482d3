using System;
using System.Collections.Generic;
using System.Linq;
using global::BepInEx;

namespace FenreNix.KeyBindings;

/// <summary>
/// Registration API for other mods. Depend on the plugin, call <see cref="Register"/> from your
/// plugin's Awake, and query the returned binding from your update loop.
/// </summary>
public static class KeyBindings
{
    /// <summary>Version of this API. Bumped only for breaking changes.</summary>
    public const int ApiVersion = 2;

    /// <summary>
    /// Registers a shortcut you own (an entry from <c>Config.Bind</c>), shown in the Key Bindings tab
    /// under the given label.
    /// </summary>
    /// <param name="defaultGamepad">
    /// The controller button bound out of the box; Reset in the tab puts it back.
    /// </param>
    public static KeyBinding Register(PluginInfo plugin, global::BepInEx.Configuration.ConfigEntry<global::BepInEx.Configuration.KeyboardShortcut> shortcut, string label, GamepadButton defaultGamepad = GamepadButton.None)
    {
        // Only the plugin is checked here; the shortcut is checked by the overload this forwards
        // to.
        if (plugin == null) throw new ArgumentNullException(nameof(plugin));
        return Register(plugin.Metadata.GUID, plugin.Metadata.Name, shortcut, label, defaultGamepad);
    }

    /// <inheritdoc cref="Register(PluginInfo, global::BepInEx.Configuration.ConfigEntry{global::BepInEx.Configuration.KeyboardShortcut}, string, GamepadButton)"/>
    public static KeyBinding Register(PluginInfo plugin, global::BepInEx.Configuration.ConfigEntry<UnityEngine.KeyCode> key, string label, GamepadButton defaultGamepad = GamepadButton.None)
    {
        if (plugin == null) throw new ArgumentNullException(nameof(plugin));
        return Register(plugin.Metadata.GUID, plugin.Metadata.Name, key, label, defaultGamepad);
    }

    /// <see cref="Register(PluginInfo, global::BepInEx.Configuration.ConfigEntry{global::BepInEx.Configuration.KeyboardShortcut}, string, GamepadButton)"/>
    public static KeyBinding Register(string modGuid, string modName, global::BepInEx.Configuration.ConfigEntry<global::BepInEx.Configuration.KeyboardShortcut> shortcut, string label, GamepadButton defaultGamepad = GamepadButton.None)
    {
        if (shortcut == null) throw new ArgumentNullException(nameof(shortcut));
        // A None default becomes the shared empty chord rather than a one-element array, so an
        // unbound default formats as "None".
        return Registry.Add(modGuid, modName, new ShortcutSource(shortcut), label, Single(defaultGamepad));
    }

    /// <inheritdoc cref="Register(PluginInfo, global::BepInEx.Configuration.ConfigEntry{global::BepInEx.Configuration.KeyboardShortcut}, string, GamepadButton)"/>
    public static KeyBinding Register(string modGuid, string modName, global::BepInEx.Configuration.ConfigEntry<UnityEngine.KeyCode> key, string label, GamepadButton defaultGamepad = GamepadButton.None)
    {
        if (key == null) throw new ArgumentNullException(nameof(key));
        return Registry.Add(modGuid, modName, new KeyCodeSource(key), label, Single(defaultGamepad));
    }

    /// <summary>
    /// Like <see cref="Register(PluginInfo, global::BepInEx.Configuration.ConfigEntry{global::BepInEx.Configuration.KeyboardShortcut}, string, GamepadButton)"/>, but the controller default is a
    /// chord: the button names joined by + ("LeftTrigger+RightTrigger"), every one of them needed
    /// together, in no particular order. Up to three buttons.
    /// </summary>
    public static KeyBinding Register(PluginInfo plugin, global::BepInEx.Configuration.ConfigEntry<global::BepInEx.Configuration.KeyboardShortcut> shortcut, string label, string defaultGamepad)
    {
        if (plugin == null) throw new ArgumentNullException(nameof(plugin));
        if (shortcut == null) throw new ArgumentNullException(nameof(shortcut));
        // The text is parsed as ChordText.Parse reads it: unknown names are skipped and a null or
        // blank string gives the empty chord, so a typo leaves the action without a controller
        // default instead of throwing.
        return Registry.Add(plugin.Metadata.GUID, plugin.Metadata.Name, new ShortcutSource(shortcut), label, ChordText.Parse(defaultGamepad));
    }

    /// <inheritdoc cref="Register(PluginInfo, global::BepInEx.Configuration.ConfigEntry{global::BepInEx.Configuration.KeyboardShortcut}, string, string)"/>
    public static KeyBinding Register(PluginInfo plugin, global::BepInEx.Configuration.ConfigEntry<UnityEngine.KeyCode> key, string label, string defaultGamepad)
    {
        if (plugin == null) throw new ArgumentNullException(nameof(plugin));
        if (key == null) throw new ArgumentNullException(nameof(key));
        return Registry.Add(plugin.Metadata.GUID, plugin.Metadata.Name, new KeyCodeSource(key), label, ChordText.Parse(defaultGamepad));
    }

    /// <summary>
    /// Shared by both single-button overloads so they produce the same empty chord as Parse.
    /// </summary>
    static GamepadButton[] Single(GamepadButton button) => button == GamepadButton.None ? ChordText.None : new[] { button };
}

/// <summary>"Select+DPadDown" and back. Buttons are joined by +; "None" stands for the empty chord.</summary>
static class ChordText
{
    /// <summary>The empty chord.</summary>
    public static readonly GamepadButton[] None = new GamepadButton[0];

    /// <summary>
    /// The inverse of Parse: an empty or null chord writes "None", which Parse reads back as empty.
    /// </summary>
    public static string Format(IReadOnlyList<GamepadButton> chord) =>
        chord == null || chord.Count == 0 ? "None" : string.Join("+", chord.Select(b => b.ToString()));

    /// <summary>Unknown names are skipped; "None", blank and repeats drop out. At most three buttons are kept.</summary>
    public static GamepadButton[] Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return None;
        var buttons = new List<GamepadButton>();
        // Commas are accepted as separators too, so "LeftTrigger,RightTrigger" parses the same as
        // the + form.
        foreach (var part in text.Split('+', ','))
            if (Enum.TryParse(part.Trim(), true, out GamepadButton b) && b != GamepadButton.None && !buttons.Contains(b))
                buttons.Add(b);
        // Repeats are removed before the cap, so "A+A+B+C+D" keeps A, B and C.
        return buttons.Take(GamepadInput.MaxChord).ToArray();
    }
}

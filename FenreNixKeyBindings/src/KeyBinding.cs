using System;
using System.Collections.Generic;
using System.Linq;

namespace FenreNix.KeyBindings;

/// <summary>
/// One remappable action from another mod. Its queries read the keyboard shortcut and the controller chord
/// together, and are meant to be called from an update loop.
/// </summary>
public sealed class KeyBinding
{
    readonly KeySource _source;
    readonly string _configKey;

    // The registered defaults stand in until BindConfig ties the controller chord to the config file.
    GamepadButton[] _gamepad;
    global::BepInEx.Configuration.ConfigEntry<string> _gamepadEntry;
    string _gamepadText;
    GamepadButton[] _gamepadParsed;

    /// <summary>
    /// Both DefaultGamepadButtons and _gamepad hold the same array; SetGamepadChord replaces
    /// _gamepad rather than writing into it, so the default survives edits.
    /// </summary>
    internal KeyBinding(string modGuid, string modName, string label, KeySource source, GamepadButton[] defaultGamepad)
    {
        ModGuid = modGuid;
        ModName = modName;
        Label = label;
        DefaultGamepadButtons = defaultGamepad;
        _source = source;
        _gamepad = defaultGamepad;
        _configKey = Registry.ConfigKey(modGuid, source.Id);
    }

    /// <summary>The action's name as shown in the tab.</summary>
    public string Label { get; }

    /// <summary>The owning mod's display name.</summary>
    public string ModName { get; }

    /// <summary>The owning mod's GUID.</summary>
    public string ModGuid { get; }

    /// <summary>The first button of the chord the controller is bound to, or <see cref="GamepadButton.None"/>.</summary>
    public GamepadButton Gamepad => GamepadButtons.Count > 0 ? GamepadButtons[0] : GamepadButton.None;

    /// <summary>The buttons to hold together for the controller, in chord order. Empty when unbound.</summary>
    public IReadOnlyList<GamepadButton> GamepadButtons
    {
        get
        {
            // A chord joined by "+". Parsed only when the text changes; the reference check is the fast path
            // for the usual case of an unchanged config value.
            if (_gamepadEntry != null)
            {
                var text = _gamepadEntry.Value;
                // The string inequality check keeps a fresh parse from running when the config
                // returns an equal string under a new reference; equal text gives the same chord,
                // so skipping is harmless.
                if (!ReferenceEquals(text, _gamepadText) && text != _gamepadText)
                {
                    _gamepadText = text;
                    _gamepadParsed = ChordText.Parse(text);
                }

                // The cached array is shared with every caller; callers must not write into it.
                return _gamepadParsed;
            }

            return _gamepad;
        }
    }

    /// <summary>What <see cref="Gamepad"/> was registered as; what the tab's Reset puts back.</summary>
    public GamepadButton DefaultGamepad => DefaultGamepadButtons.Length > 0 ? DefaultGamepadButtons[0] : GamepadButton.None;

    /// <summary>The buttons the controller chord was registered as; what the tab's Reset puts back.</summary>
    public GamepadButton[] DefaultGamepadButtons { get; }

    public event Action Changed;

    /// <summary>True on the frame the key goes down.</summary>
    public bool IsDown() => _source.IsDown() || GamepadInput.IsDown(GamepadButtons);

    /// <summary>True on the frame the key goes down, then on every frame it is held.</summary>
    public bool IsPressed() => _source.IsPressed() || GamepadInput.IsPressed(GamepadButtons);

    /// <summary>True on the frame the key comes up.</summary>
    public bool IsUp() => _source.IsUp() || GamepadInput.IsUp(GamepadButtons);

    internal KeySource Source => _source;

    internal void SetGamepad(GamepadButton button) => SetGamepadChord(button == GamepadButton.None ? ChordText.None : new GamepadButton[] { button });

    internal void SetGamepadChord(IReadOnlyList<GamepadButton> buttons)
    {
        // None entries, repeats and anything past MaxChord drop out here, so { A, A, B, C, D } is
        // stored as "A+B+C".
        var chord = buttons.Where(b => b != GamepadButton.None).Distinct().Take(GamepadInput.MaxChord).ToArray();
        // Once bound, the config entry is the only store; _gamepad is left as it was and is no
        // longer read.
        if (_gamepadEntry != null)
            _gamepadEntry.Value = ChordText.Format(chord);
        else
            _gamepad = chord;
    }

    internal void BindConfig(global::BepInEx.Configuration.ConfigFile file)
    {
        // A second call keeps the first binding, so Initialize and Add may both reach a binding
        // without binding it twice.
        if (_gamepadEntry != null) return;
        // The current chord, not the registered default, becomes the entry's default, so a chord
        // set before the file existed is what gets written.
        _gamepadEntry = file.Bind("Controller", _configKey, ChordText.Format(_gamepad),
            $"Controller button (or buttons held together, joined by +) for '{Label}' of {ModName}. " +
            "Change it in the Key Bindings tab of the game settings.");
    }

    /// <summary>
    /// Raised only when something calls it; setting the chord or the key does not raise it by
    /// itself.
    /// </summary>
    internal void NotifyChanged() => Changed?.Invoke();
}

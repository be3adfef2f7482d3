/*
 * Puts the two config entry types a binding can come from behind one abstract shape. Bindings and
 * the tab can then read input, show a label, compare for clashes, write a captured key and undo
 * edits without knowing the entry type. ShortcutSource defers to the shortcut value's own input
 * checks and keeps modifiers. KeyCodeSource asks Unity's legacy Input about one key and discards
 * any modifiers it is given.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace FenreNix.KeyBindings;

/// <summary>
/// Adapter over the two config shapes mods actually use, so one settings row renders both the usual <c>KeyCode</c> binding
/// and the shortcuts that additionally carry modifier keys.
/// </summary>
internal abstract class KeySource
{
    /// <summary><c>Section.Key</c> of the bound config entry; the controller chord's config key is built from it.</summary>
    public abstract string Id { get; }

    /// <summary>
    /// The wrapped config entry itself. The registry compares it by reference, so registering the
    /// same entry twice returns the first binding.
    /// </summary>
    public abstract object Entry { get; }

    /// <summary>False for a bare <c>KeyCode</c> entry: those carry no modifiers, so capture keeps none.</summary>
    public abstract bool AllowsModifiers { get; }

    public abstract bool IsDown();
    public abstract bool IsPressed();
    public abstract bool IsUp();
    public abstract string Display();
    /// <summary>
    /// Text that is equal for two entries bound to the same keys, and empty when unbound. A plain B
    /// gives "B" from either subclass.
    /// </summary>
    public abstract string ConflictKey();
    public abstract void Set(KeyCode key, IReadOnlyList<KeyCode> modifiers);
    public abstract void ResetToDefault();

    /// <summary>The entry's current value.</summary>
    public abstract object Snapshot();

    /// <summary>Puts back a <see cref="Snapshot"/>.</summary>
    public abstract void Restore(object snapshot);
}

internal sealed class ShortcutSource : KeySource
{
    readonly ConfigEntry<KeyboardShortcut> _entry;

    public ShortcutSource(ConfigEntry<KeyboardShortcut> entry) { _entry = entry; }

    public override string Id => _entry.Definition.Section + "." + _entry.Definition.Key;
    public override object Entry => _entry;
    public override bool AllowsModifiers => true;

    public override bool IsDown() => _entry.Value.IsDown();
    public override bool IsPressed() => _entry.Value.IsPressed();
    public override bool IsUp() => _entry.Value.IsUp();
    public override string Display() => KeyNames.Format(_entry.Value);

    public override string ConflictKey()
    {
        var shortcut = _entry.Value;
        if (shortcut.MainKey == KeyCode.None) return "";
        // Modifiers are sorted by name so the order they were listed in does not matter. LeftShift
        // and LeftControl with B give "LeftControl+LeftShift+B" either way.
        return string.Join("+", shortcut.Modifiers.Select(m => m.ToString()).OrderBy(m => m)
            .Concat(new[] { shortcut.MainKey.ToString() }));
    }

    /// <summary>
    /// Copies the modifiers into a new array and replaces the whole shortcut. Assigning Value is
    /// what writes the change to the entry.
    /// </summary>
    public override void Set(KeyCode key, IReadOnlyList<KeyCode> modifiers)
        => _entry.Value = new KeyboardShortcut(key, modifiers.ToArray());

    /// <summary>
    /// DefaultValue is typed as object, hence the cast back to the entry's value type.
    /// </summary>
    public override void ResetToDefault() => _entry.Value = (KeyboardShortcut)_entry.DefaultValue;

    /// <summary>
    /// Returns the value boxed. Restore casts it back to this subclass's type, so a snapshot taken
    /// from the other subclass throws InvalidCastException.
    /// </summary>
    public override object Snapshot() => _entry.Value;
    public override void Restore(object snapshot) => _entry.Value = (KeyboardShortcut)snapshot;
}

internal sealed class KeyCodeSource : KeySource
{
    readonly ConfigEntry<KeyCode> _entry;

    public KeyCodeSource(ConfigEntry<KeyCode> entry) { _entry = entry; }

    public override string Id => _entry.Definition.Section + "." + _entry.Definition.Key;
    public override object Entry => _entry;
    public override bool AllowsModifiers => false;

    /// <summary>
    /// An unbound entry never reports input, because KeyCode.None is rejected before Input is
    /// asked.
    /// </summary>
    public override bool IsDown() => _entry.Value != KeyCode.None && Input.GetKeyDown(_entry.Value);
    public override bool IsPressed() => _entry.Value != KeyCode.None && Input.GetKey(_entry.Value);
    public override bool IsUp() => _entry.Value != KeyCode.None && Input.GetKeyUp(_entry.Value);
    public override string Display() => _entry.Value == KeyCode.None ? KeyNames.Unbound : KeyNames.Friendly(_entry.Value);
    public override string ConflictKey() => _entry.Value == KeyCode.None ? "" : _entry.Value.ToString();
    /// <summary>
    /// Only the main key is stored and the modifiers are dropped, in line with AllowsModifiers
    /// being false.
    /// </summary>
    public override void Set(KeyCode key, IReadOnlyList<KeyCode> modifiers) => _entry.Value = key;
    public override void ResetToDefault() => _entry.Value = (KeyCode)_entry.DefaultValue;

    public override object Snapshot() => _entry.Value;
    public override void Restore(object snapshot) => _entry.Value = (KeyCode)snapshot;
}

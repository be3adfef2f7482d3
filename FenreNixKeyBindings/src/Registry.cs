/*
 * Keeps every registered binding grouped by owning mod, guarded by one lock. Registering the same
 * config entry again hands back the same binding. Each binding's controller chord is tied to the
 * plugin's config file right away if the file is known, or, if registered earlier, when Initialize
 * runs. Snapshot returns the sections sorted by display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using global::BepInEx.Configuration;

namespace FenreNix.KeyBindings;

internal sealed class ModSection
{
    /// <summary>
    /// A blank mod name falls back to the GUID, so every section has a name to sort and show by.
    /// </summary>
    public ModSection(string guid, string name) { Guid = guid; Name = string.IsNullOrWhiteSpace(name) ? guid : name; }

    public string Guid { get; }
    public string Name { get; }
    public List<KeyBinding> Bindings { get; } = new List<KeyBinding>();
}

/// <summary>
/// Bindings grouped by owning mod. Another plugin may register before this one has its config file, so
/// entries are bound against the file when it exists and parked until it does, otherwise.
/// </summary>
internal static class Registry
{
    static readonly object Gate = new object();
    static readonly Dictionary<string, ModSection> Sections = new Dictionary<string, ModSection>();
    static readonly List<KeyBinding> Pending = new List<KeyBinding>();

    /// <summary>The plugin's config file once it is known; bindings registered earlier bind on assignment.</summary>
    public static ConfigFile Config { get; private set; }

    public static bool HasAny
    {
        get { lock (Gate) return Sections.Values.Any(s => s.Bindings.Count > 0); }
    }

    public static void Initialize(ConfigFile config)
    {
        lock (Gate)
        {
            Config = config;
            foreach (var binding in Pending) binding.BindConfig(config);
            Pending.Clear();
        }
    }

    public static KeyBinding Add(string modGuid, string modName, KeySource source, string label, GamepadButton[] defaultGamepad)
    {
        if (string.IsNullOrWhiteSpace(modGuid)) throw new ArgumentException("modGuid is required", nameof(modGuid));
        if (string.IsNullOrWhiteSpace(label)) throw new ArgumentException("label is required", nameof(label));

        lock (Gate)
        {
            // The first registration for a GUID fixes the section's name. Later calls with a
            // different name keep the first one.
            if (!Sections.TryGetValue(modGuid, out var section))
                Sections[modGuid] = section = new ModSection(modGuid, modName);

            // Duplicates are matched by config entry reference, not by label. A repeat call
            // returns the earlier binding and ignores its new label and default chord.
            var existing = section.Bindings.FirstOrDefault(b => ReferenceEquals(b.Source.Entry, source.Entry));
            if (existing != null) return existing;

            var binding = new KeyBinding(modGuid, section.Name, label, source, defaultGamepad);
            section.Bindings.Add(binding);
            // A non-null Config means Initialize has run. Otherwise the binding waits in Pending
            // until it does.
            if (Config != null) binding.BindConfig(Config);
            else Pending.Add(binding);
            return binding;
        }
    }

    public static List<ModSection> Snapshot()
    {
        // Returns a new list, but the sections and their binding lists inside it are the shared
        // ones. Names compare ordinally, ignoring case.
        lock (Gate)
            return Sections.Values
                .Where(s => s.Bindings.Count > 0)
                .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
    }

    public static string ConfigKey(string modGuid, string id)
    {
        var key = modGuid + "." + id;
        // Each listed character becomes an underscore. For example, GUID "my.mod" with id
        // "General.Open [Map]" gives "my.mod.General.Open _Map_".
        foreach (var c in new[] { '=', '\n', '\t', '"', '\'', '[', ']' }) key = key.Replace(c, '_');
        return key;
    }
}

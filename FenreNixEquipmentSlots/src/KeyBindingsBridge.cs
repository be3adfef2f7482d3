/*
 * Wraps one hotkey so callers can ask IsDown, IsPressed or IsUp without knowing whether the
 * optional key bindings library is loaded. Register first tries, through reflection only, to
 * register the config entry with that library, and keeps the returned binding object. The
 * constructor then looks up that binding's parameterless IsDown, IsPressed and IsUp methods. Each
 * query uses the library method when both the binding and that method exist; otherwise it calls a
 * delegate built from the config entry.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace FenreNix.EquipmentSlots
{
    /// <summary>
    /// Soft integration with FenreNix.KeyBindings: the hotkeys read the settings screen
    /// entry when it is there and fall back to their own config entry when it is not.
    /// </summary>
    internal sealed class KeyBindingsBridge
    {
        private const string LibraryGuid = "sylelix.qol.keybindings";
        private const int MinimumApiVersion = 1;

        /// <summary>
        /// Holds the object returned by the library's Register, or null when registration did not
        /// happen; its type is only known at run time.
        /// </summary>
        private readonly object _binding;
        private readonly Func<bool> _ownDown;
        private readonly Func<bool> _ownPressed;
        private readonly Func<bool> _ownUp;
        private readonly MethodInfo _isDown;
        private readonly MethodInfo _isPressed;
        private readonly MethodInfo _isUp;

        private KeyBindingsBridge(object binding, Func<bool> down, Func<bool> pressed, Func<bool> up)
        {
            _binding = binding;
            _ownDown = down;
            _ownPressed = pressed;
            _ownUp = up;
            // Without a binding the reflected methods stay null, and every query uses the own
            // delegates.
            if (binding == null)
            {
                return;
            }
            var type = binding.GetType();
            _isDown = type.GetMethod("IsDown", System.Type.EmptyTypes);
            _isPressed = type.GetMethod("IsPressed", System.Type.EmptyTypes);
            _isUp = type.GetMethod("IsUp", System.Type.EmptyTypes);
        }

        public bool Registered => _binding != null;

        public bool IsDown() =>
            _binding != null && _isDown != null ? (bool)_isDown.Invoke(_binding, null) : _ownDown();

        public bool IsPressed() =>
            _binding != null && _isPressed != null ? (bool)_isPressed.Invoke(_binding, null) : _ownPressed();

        public bool IsUp() =>
            _binding != null && _isUp != null ? (bool)_isUp.Invoke(_binding, null) : _ownUp();

        /// <summary>
        /// The delegates read shortcut.Value on every call, so changes to the config entry while
        /// the game runs reach the fallback path.
        /// </summary>
        public static KeyBindingsBridge Register(BaseUnityPlugin plugin, ConfigEntry<KeyboardShortcut> shortcut,
            string label, string defaultGamepad = "None") =>
            new KeyBindingsBridge(TryRegister(plugin, shortcut, label, defaultGamepad),
                () => shortcut.Value.IsDown(), () => shortcut.Value.IsPressed(), () => shortcut.Value.IsUp());

        /// <summary>
        /// For a bare KeyCode entry, KeyCode.None means unbound, so each delegate returns false
        /// without asking Input.
        /// </summary>
        public static KeyBindingsBridge Register(BaseUnityPlugin plugin, ConfigEntry<KeyCode> key,
            string label, string defaultGamepad = "None") =>
            new KeyBindingsBridge(TryRegister(plugin, key, label, defaultGamepad),
                () => key.Value != KeyCode.None && Input.GetKeyDown(key.Value),
                () => key.Value != KeyCode.None && Input.GetKey(key.Value),
                () => key.Value != KeyCode.None && Input.GetKeyUp(key.Value));

        private static object TryRegister(BaseUnityPlugin plugin, object entry, string label, string defaultGamepad)
        {
            try
            {
                // Every failure to find the library, its two types or a high enough API version
                // returns null, which puts the bridge on its fallback.
                if (!Chainloader.PluginInfos.TryGetValue(LibraryGuid, out var info) || info.Instance == null)
                {
                    return null;
                }
                var assembly = info.Instance.GetType().Assembly;
                var bindingsType = assembly.GetType("FenreNix.KeyBindings.KeyBindings");
                var buttonType = assembly.GetType("FenreNix.KeyBindings.GamepadButton");
                if (bindingsType == null || buttonType == null)
                {
                    return null;
                }
                var apiVersion = bindingsType.GetField("ApiVersion", BindingFlags.Public | BindingFlags.Static);
                // ApiVersion is read as a constant field; a missing field or a value below
                // MinimumApiVersion leaves the entry unregistered.
                if (apiVersion == null || (int)apiVersion.GetRawConstantValue() < MinimumApiVersion)
                {
                    return null;
                }
                var apiLevel = (int)apiVersion.GetRawConstantValue();
                var gamepad = defaultGamepad ?? "None";

                // Multi-button overload (API 2).
                if (apiLevel >= 2)
                {
                    // The parameter list includes entry.GetType(), so a KeyboardShortcut entry and
                    // a KeyCode entry each find the library overload for their own type.
                    var combo = bindingsType.GetMethod("Register", new[] { typeof(PluginInfo), entry.GetType(), typeof(string), typeof(string) });
                    if (combo != null)
                    {
                        return combo.Invoke(null, new object[] { plugin.Info, entry, label, gamepad });
                    }
                }

                // Older library version: only the first gamepad button is used.
                object button;
                try
                {
                    // A default naming several buttons joined by '+' keeps only the first name.
                    // Parsing ignores case, and an unknown name throws ArgumentException, which
                    // selects None.
                    button = System.Enum.Parse(buttonType, gamepad.Split('+')[0].Trim(), true);
                }
                catch (System.ArgumentException)
                {
                    button = System.Enum.Parse(buttonType, "None");
                }
                var method = bindingsType.GetMethod("Register", new[] { typeof(PluginInfo), entry.GetType(), typeof(string), buttonType });
                // If no matching Register overload exists, method is null and so is the result,
                // which again means fallback.
                return method?.Invoke(null, new object[] { plugin.Info, entry, label, button });
            }
            catch (System.Exception e)
            {
                // A broken library version must not take the food and arrow hotkeys down with it.
                var log = BepInEx.Logging.Logger.CreateLogSource(plugin.Info.Metadata.Name);
                log.LogWarning($"Could not register '{label}' with the Key Bindings mod: {e.Message}");
                // The log source exists only for this warning and is removed right after, so
                // failed registrations leave no extra sources in BepInEx.
                BepInEx.Logging.Logger.Sources.Remove(log);
                return null;
            }
        }
    }
}

/*
 * Wraps a hotkey so callers can ask for its down, pressed and up state without knowing whether the
 * optional Key Bindings mod is loaded. Register builds fallback lambdas over the config entry and
 * asks TryRegister, through reflection, for a binding object from that mod. The constructor looks
 * up the binding's three query methods once. Each query then calls the binding's method when both
 * the binding and that method were found, and otherwise runs its lambda. An exception during
 * registration is logged and yields null, so the bridge polls the config entry instead.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace FenreNix.QuickStack
{
    /// <summary>
    /// Hands a hotkey to the optional Key Bindings mod when it is loaded. The mod is reached through
    /// reflection only, so there is no hard reference; without it, or when registering fails, the
    /// config entry is polled directly.
    /// </summary>
    internal sealed class KeyBindingsBridge
    {
        private const string LibraryGuid = "sylelix.qol.keybindings";
        /// <summary>
        /// A published ApiVersion below this value makes TryRegister return null.
        /// </summary>
        private const int MinimumApiVersion = 1;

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
            // With no binding the three MethodInfo fields stay null, so every query takes the
            // fallback lambda.
            if (binding == null) return;

            Type type = binding.GetType();
            // Only parameterless overloads match; a missing method leaves its field null, and only
            // that one query falls back to the config entry.
            _isDown = type.GetMethod("IsDown", Type.EmptyTypes);
            _isPressed = type.GetMethod("IsPressed", Type.EmptyTypes);
            _isUp = type.GetMethod("IsUp", Type.EmptyTypes);
        }

        public bool Registered => _binding != null;

        public bool IsDown()
        {
            if (_binding == null || _isDown == null) return _ownDown();
            return (bool)_isDown.Invoke(_binding, null);
        }

        public bool IsPressed()
        {
            if (_binding == null || _isPressed == null) return _ownPressed();
            return (bool)_isPressed.Invoke(_binding, null);
        }

        public bool IsUp()
        {
            if (_binding == null || _isUp == null) return _ownUp();
            return (bool)_isUp.Invoke(_binding, null);
        }

        public static KeyBindingsBridge Register(BaseUnityPlugin plugin, ConfigEntry<KeyboardShortcut> shortcut, string label, string defaultGamepad = "None")
        {
            return new KeyBindingsBridge(
                TryRegister(plugin, shortcut, label, defaultGamepad),
                () => shortcut.Value.IsDown(),
                () => shortcut.Value.IsPressed(),
                () => shortcut.Value.IsUp());
        }

        public static KeyBindingsBridge Register(BaseUnityPlugin plugin, ConfigEntry<KeyCode> key, string label, string defaultGamepad = "None")
        {
            // The KeyCode.None check makes an unset key read as never pressed rather than passing
            // None to Input.
            return new KeyBindingsBridge(
                TryRegister(plugin, key, label, defaultGamepad),
                () => key.Value != KeyCode.None && Input.GetKeyDown(key.Value),
                () => key.Value != KeyCode.None && Input.GetKey(key.Value),
                () => key.Value != KeyCode.None && Input.GetKeyUp(key.Value));
        }

        private static object TryRegister(BaseUnityPlugin plugin, object entry, string label, string defaultGamepad)
        {
            try
            {
                if (!Chainloader.PluginInfos.TryGetValue(LibraryGuid, out PluginInfo info) || info.Instance == null)
                {
                    return null;
                }

                Assembly assembly = info.Instance.GetType().Assembly;
                Type api = assembly.GetType("FenreNix.KeyBindings.KeyBindings");
                Type buttonType = assembly.GetType("FenreNix.KeyBindings.GamepadButton");
                if (api == null || buttonType == null)
                {
                    return null;
                }

                FieldInfo versionField = api.GetField("ApiVersion", BindingFlags.Static | BindingFlags.Public);
                // GetRawConstantValue only works on a constant field; on any other field it
                // throws, and the outer catch turns that into a null binding.
                if (versionField == null || (int)versionField.GetRawConstantValue() < MinimumApiVersion)
                {
                    return null;
                }

                int version = (int)versionField.GetRawConstantValue();
                string gamepad = defaultGamepad ?? "None";

                // From API version 2 on the gamepad default is passed as text.
                if (version >= 2)
                {
                    // If the string overload is missing, control falls through to the older
                    // GamepadButton overload below.
                    MethodInfo register = api.GetMethod("Register", new[] { typeof(PluginInfo), entry.GetType(), typeof(string), typeof(string) });
                    if (register != null)
                    {
                        return register.Invoke(null, new object[] { plugin.Info, entry, label, gamepad });
                    }
                }

                // Older versions take a single GamepadButton: the first button of a combination.
                object button;
                try
                {
                    // For text "X + Y" the split keeps "X", trims it and parses it
                    // case-insensitively. A name the enum lacks throws ArgumentException and
                    // becomes None.
                    button = Enum.Parse(buttonType, gamepad.Split('+')[0].Trim(), true);
                }
                catch (ArgumentException)
                {
                    button = Enum.Parse(buttonType, "None");
                }

                // When no overload with this signature exists, ?. returns null and the bridge
                // falls back to the config entry.
                return api.GetMethod("Register", new[] { typeof(PluginInfo), entry.GetType(), typeof(string), buttonType })
                    ?.Invoke(null, new object[] { plugin.Info, entry, label, button });
            }
            catch (Exception e)
            {
                // The log source exists only for this warning. It is removed from Logger.Sources
                // afterwards.
                ManualLogSource log = BepInEx.Logging.Logger.CreateLogSource(plugin.Info.Metadata.Name);
                log.LogWarning("Could not register '" + label + "' with the Key Bindings mod: " + e.Message);
                BepInEx.Logging.Logger.Sources.Remove(log);
                return null;
            }
        }
    }
}

/*
 * Sets the plugin up once when it loads: binds the general, hotkey and layout config entries,
 * connects each hotkey to the optional key bindings screen, and prepares the quiver item. Only
 * when Enabled is true does it then apply the assembly's Harmony patches. The static fields are
 * filled here and read by the patch classes, such as ArrowHotkeyPatch reading ArrowBindings. They
 * are valid only after Awake has run. Patching happens only in this method, so changing Enabled
 * takes effect on the next start.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using FenreNix.EquipmentSlots.Quiver;
using UnityEngine;

namespace FenreNix.EquipmentSlots
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [BepInDependency("sylelix.qol.keybindings", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
    public class EquipmentSlotsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "sylelix.qol.equipmentslots";
        public const string PluginName = "Nathans Equipment Slots";
        public const string PluginVersion = "0.4.0";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Holds three shortcuts per array, one per bag slot, with index i meaning slot i + 1.
        /// EatBindings and ArrowBindings are built below in the same length and order, so index i
        /// of a key array and of its binding array refer to the same slot.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut>[] EatKeys;
        internal static ConfigEntry<KeyboardShortcut>[] ArrowKeys;
        internal static KeyBindingsBridge[] EatBindings;
        internal static KeyBindingsBridge[] ArrowBindings;
        internal static ConfigEntry<float> PanelOffsetX;
        internal static ConfigEntry<float> PanelOffsetY;
        internal static ConfigEntry<float> ArrowHudOffsetX;
        internal static ConfigEntry<float> FoodKeyHudOffsetX;

        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true,
                "Switches the effects of the mod on or off. Items in the equipment slots stay in the " +
                "character's data and are back when the mod is enabled again; take them out first if you " +
                "want to use them without the mod. Applies after a restart.");
            EatKeys = new[]
            {
                Config.Bind("Hotkeys", "EatFoodSlot1", new KeyboardShortcut(KeyCode.Z), "Eat the food in food bag slot 1."),
                Config.Bind("Hotkeys", "EatFoodSlot2", new KeyboardShortcut(KeyCode.V), "Eat the food in food bag slot 2."),
                Config.Bind("Hotkeys", "EatFoodSlot3", new KeyboardShortcut(KeyCode.B), "Eat the food in food bag slot 3.")
            };
            // Every arrow default needs Left Alt held with the digit. ArrowHotkeyPatch blocks
            // hotbar use while any of these is pressed, so the digit alone does not also use a
            // hotbar item.
            ArrowKeys = new[]
            {
                Config.Bind("Hotkeys", "SelectArrowsSlot1",
                    new KeyboardShortcut(KeyCode.Alpha1, KeyCode.LeftAlt), "Select the arrows in quiver slot 1."),
                Config.Bind("Hotkeys", "SelectArrowsSlot2",
                    new KeyboardShortcut(KeyCode.Alpha2, KeyCode.LeftAlt), "Select the arrows in quiver slot 2."),
                Config.Bind("Hotkeys", "SelectArrowsSlot3",
                    new KeyboardShortcut(KeyCode.Alpha3, KeyCode.LeftAlt), "Select the arrows in quiver slot 3.")
            };
            // Register in the shared Key Bindings settings screen when it is installed.
            EatBindings = new KeyBindingsBridge[EatKeys.Length];
            for (var i = 0; i < EatKeys.Length; i++)
            {
                // Register always returns a bridge object. When the key bindings mod is absent or
                // refuses the entry, that bridge reads the config shortcut itself, so these arrays
                // need no null checks.
                EatBindings[i] = KeyBindingsBridge.Register(this, EatKeys[i], $"Eat food from food bag slot {i + 1}");
            }
            ArrowBindings = new KeyBindingsBridge[ArrowKeys.Length];
            for (var i = 0; i < ArrowKeys.Length; i++)
            {
                ArrowBindings[i] = KeyBindingsBridge.Register(this, ArrowKeys[i], $"Select arrows in quiver slot {i + 1}");
            }
            PanelOffsetX = Config.Bind("Layout", "EquipmentPanelOffsetX", 150f,
                "Distance of the equipment panel from the right edge of the inventory (UI pixels).");
            PanelOffsetY = Config.Bind("Layout", "EquipmentPanelOffsetY", 0f,
                "Distance of the equipment panel below the top edge of the inventory (UI pixels).");
            ArrowHudOffsetX = Config.Bind("Layout", "ArrowHudOffsetX", 12f,
                "Gap between the guardian power display (Eikthyr etc.) and the arrow display (UI pixels).");
            FoodKeyHudOffsetX = Config.Bind("Layout", "FoodKeyHudOffsetX", 40f,
                "Distance of the food hotkey labels to the left of the food display (UI pixels).");

            // The quiver item is set up even when the mod is disabled.
            QuiverFeature.Init();

            // Returning here keeps the config entries and bridges but skips patching. The
            // HarmonyPatch classes only take effect through PatchAll below.
            if (!Enabled.Value)
            {
                Log.LogInfo("Disabled in the config: the equipment slots, bags and hotkeys are off.");
                return;
            }
            // PatchAll applies every HarmonyPatch-marked class in this assembly, with the plugin
            // GUID as the Harmony ID.
            new Harmony(PluginGuid).PatchAll();
        }
    }
}

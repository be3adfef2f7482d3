using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace FenreNix.QuickStack
{
    /// <summary>
    /// One button that moves the matching items from your inventory into every container close by.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    // Optional: with the Key Bindings mod installed the hotkeys are registered there, without it they
    // are read straight from the config entries.
    [BepInDependency("sylelix.qol.keybindings", BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.None)]
    public class QuickStackPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "sylelix.qol.quickstack";
        public const string PluginName = "Nathans Quick Stack";
        public const string PluginVersion = "0.2.2";

        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<KeyboardShortcut> StackKey;
        internal static KeyBindingsBridge StackBinding;
        internal static ConfigEntry<float> Radius;

        // The shortcut an item's padlock is toggled with. Default alt + left mouse button.
        internal static ConfigEntry<KeyboardShortcut> LockShortcut;
        internal static KeyBindingsBridge LockBinding;

        private void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind(
                "General",
                "Enabled",
                true,
                "Turns the mod on or off (quick stack, item locks and the padlock icons). Takes effect immediately.");

            StackKey = Config.Bind(
                "Hotkeys",
                "StackKey",
                new KeyboardShortcut(KeyCode.G, KeyCode.LeftControl),
                "Quick stack your inventory into the chests nearby.");

            Radius = Config.Bind(
                "General",
                "Radius",
                10f,
                new ConfigDescription("How far away (in meters) chests are used.", new AcceptableValueRange<float>(1f, 50f)));

            LockShortcut = Config.Bind(
                "Hotkeys",
                "LockShortcut",
                new KeyboardShortcut(KeyCode.Mouse0, KeyCode.LeftAlt),
                "Click an item in your inventory with this shortcut to lock or unlock it "
                + "(default: Alt + left mouse button).");

            // Registered before the Harmony patches run, so the patches always find both bindings set.
            StackBinding = KeyBindingsBridge.Register(this, StackKey, "Quick stack into nearby chests");
            // Both bindings are set up before PatchAll so the click and hotkey patches never see
            // them null.
            LockBinding = KeyBindingsBridge.Register(this, LockShortcut, "Lock or unlock an item (click it)");

            new Harmony(PluginGuid).PatchAll();
            Log.LogInfo($"{PluginName} {PluginVersion} loaded");
        }
    }

    /// <summary>
    /// The chests that count as "in range": container pieces (cooking stations are containers too) within the radius.
    /// </summary>
    internal static class ChestFinder
    {
        internal static List<Container> InRange(Vector3 center, float radius)
        {
            List<Piece> pieces = new List<Piece>();
            // Pieces are gathered first and filtered second, since only pieces carrying a
            // Container component count.
            Piece.GetAllPiecesInRadius(center, radius, pieces);

            List<Container> chests = new List<Container>();
            foreach (Piece piece in pieces)
            {
                Container container = piece.GetComponent<Container>();
                if (container != null)
                {
                    chests.Add(container);
                }
            }
            return chests;
        }
    }

    /// <summary>
    /// Items locked with the lock shortcut (alt + left mouse button by default). A locked stack stays where
    /// it is when "Stack all" runs. The flag rides along in the item's m_customData.
    /// </summary>
    internal static class ItemLock
    {
        /// <summary>
        /// The key sits in the item's own custom data, so a lock travels with the item and is saved
        /// with it.
        /// </summary>
        private const string Key = "sylelix.quickstack.locked";

        internal static bool IsLocked(ItemDrop.ItemData item)
        {
            // A null item reports unlocked, so empty cells can be passed straight in.
            return item != null && item.m_customData.ContainsKey(Key);
        }

        internal static void Toggle(ItemDrop.ItemData item)
        {
            // Remove returns false when the key was absent, so one lookup decides lock or unlock;
            // the stored value is never read, only the key's presence.
            if (!item.m_customData.Remove(Key))
            {
                item.m_customData[Key] = "1";
            }
        }

        internal static void Unlock(ItemDrop.ItemData item)
        {
            // Removing a missing key is harmless, so unlocking an item that was never locked costs
            // nothing.
            item.m_customData.Remove(Key);
        }
    }

    /// <summary>
    /// The stack hotkey: stacks the local player's inventory into every chest in range.
    /// </summary>
    [HarmonyPatch(typeof(Player), "Update")]
    internal static class QuickStackHotkeyPatch
    {
        private static void Postfix(Player __instance)
        {
            if (!QuickStackPlugin.Enabled.Value) return;
            // Only the local player's Update acts, so other players' characters never trigger a
            // quick stack.
            if (__instance != Player.m_localPlayer) return;
            // TakeInput is false while a text field or menu has focus, so the hotkey does not fire
            // while typing.
            if (!__instance.TakeInput()) return;
            // IsDown is true only on the frame the shortcut goes down, so holding it stacks once,
            // not every frame.
            if (!QuickStackPlugin.StackBinding.IsDown()) return;

            // Radius is clamped to 1 to 50 meters by the config range, so the search never grows
            // past 50 meters.
            List<Container> chests = ChestFinder.InRange(__instance.transform.position, QuickStackPlugin.Radius.Value);
            QuickStackPlugin.Log.LogDebug($"Quick stack: {chests.Count} chest(s) in range");
            // An empty list gets a message and returns, so the player sees why nothing moved.
            if (chests.Count == 0)
            {
                __instance.Message(MessageHud.MessageType.Center, "No chests nearby", 0, null, false);
                return;
            }

            foreach (Container chest in chests)
            {
                // A container without an inventory is skipped, since StackAll has nothing to move
                // it into.
                if (chest.GetInventory() != null)
                {
                    // Each chest's StackAll runs inside the StackAllScopePatch window, which is
                    // what keeps locked items in the player's inventory.
                    chest.StackAll();
                }
            }
        }
    }
}

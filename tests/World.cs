/*
 * Boots the game host once with the four plugin assemblies, then gives tests a reset, shortcuts
 * for opening the inventory and adding items, and a reader for the last HUD message. Parallel runs
 * are disabled for the whole assembly because every test drives the same Player and GUI
 * singletons.
 */
using System.IO;
using System.Linq;
using FenreNix.EquipmentSlots;
using FenreNix.EquipmentSlots.Equipment;
using FenreNix.Hauling;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenreNix.Tests
{
    // The plugins are loaded once for the whole run; each test starts from an emptied player.
    internal static class World
    {
        /// <summary>
        /// Each run writes its config files into a new temp directory, so files left by earlier
        /// runs never affect the defaults that tests read.
        /// </summary>
        public static readonly Player Player = GameHost.Start(Directory.CreateTempSubdirectory("fenrenix").FullName,
            typeof(HaulingPlugin).Assembly, typeof(KeyBindingsPlugin).Assembly,
            typeof(EquipmentSlotsPlugin).Assembly, typeof(QuickStackPlugin).Assembly);

        public static Player Fresh()
        {
            var p = Player;
            // Releasing every KeyCode stops a key left held by a failed test from firing hotkeys
            // in the next one.
            foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode))) Input.SetKey(key, false);
            Gamepad.current = null;
            InventoryGui.instance.Hide();
            EquipmentStorage.Get().m_inventory.Clear();
            p.m_inventory.m_inventory.Clear();
            p.m_helmetItem = p.m_chestItem = p.m_legItem = p.m_shoulderItem = p.m_utilityItem = p.m_trinketItem = p.m_ammoItem = null;
            p.m_velocity = Vector3.zero;
            p.m_onGround = p.m_takeInput = true;
            p.m_running = p.m_crouching = p.m_swimming = p.m_inInterior = p.m_dead = false;
            p.m_skills = new Skills();
            p.m_foods.Clear();
            MessageHud.instance.m_shown.Clear();
            // One frame lets the plugins see the cleared state before the test acts.
            GameHost.Frames(1);
            return p;
        }

        public static InventoryGui OpenInventory()
        {
            InventoryGui.instance.Show();
            GameHost.Frames(1);
            return InventoryGui.instance;
        }

        public static ItemDrop.ItemData Give(string prefab, int stack = 1) => Player.GetInventory().AddItem(prefab, stack);

        /// <summary>
        /// Null when no message has been shown.
        /// </summary>
        public static string LastMessage => MessageHud.instance.m_shown.LastOrDefault();
    }
}

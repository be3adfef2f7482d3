/*
 * Lets the gamepad tab buttons move focus through the custom slot panels as well as through the
 * inventory screen's own groups. Harmony prefixes intercept tab handling and group activation.
 * Activating a group that a panel owns focuses that panel and skips the vanilla call, while any
 * activation by index clears panel focus through Release. _active holds the focused panel, or null
 * while a vanilla group has focus.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Slots
{
    static class GamepadGroups
    {
        // The inventory's own groups, by index
        const int ChestGroup = 0, InventoryGroup = 1, SkillsGroup = 2, CraftingGroup = 3;

        /// <summary>
        /// Set only by Focus and cleared by Release, which the index-based SetActiveGroup postfix
        /// calls.
        /// </summary>
        static SlotPanel _active;

        public static void Release()
        {
            _active = null;
            foreach (var panel in Panels.All) panel.Group?.SetActive(false);
        }

        // Tab order: left-to-right as the panels sit on the screen.
        static List<object> Order(InventoryGui gui)
        {
            // Hidden panels and a closed chest are left out, so tabbing never lands on something
            // that is not on screen.
            var order = new List<object>();
            if (Panels.QuiverPanel.IsShown) order.Add(Panels.QuiverPanel);
            if (Panels.FoodbagPanel.IsShown) order.Add(Panels.FoodbagPanel);
            if (gui.IsContainerOpen()) order.Add(ChestGroup);
            order.Add(InventoryGroup);
            if (Panels.EquipmentPanel.IsShown) order.Add(Panels.EquipmentPanel);
            order.Add(SkillsGroup);
            order.Add(CraftingGroup);
            return order;
        }

        static void Focus(InventoryGui gui, object target, bool playSound)
        {
            if (target is SlotPanel panel)
            {
                // Vanilla groups are switched off directly rather than through SetActiveGroup,
                // whose postfix would clear _active again.
                foreach (var group in gui.m_uiGroups) group.SetActive(false);
                _active = panel;
                foreach (var p in Panels.All) p.Group?.SetActive(p == panel);
                if (playSound && Player.m_localPlayer)
                    gui.m_setActiveGroupEffects?.Create(Player.m_localPlayer.transform.position, Quaternion.identity);
            }
            else
                gui.SetActiveGroup((int)target, playSound);
        }

        /// <summary>Called when a group goes active; focuses the panel that owns it.</summary>
        internal static bool Activate(InventoryGui gui, UIGroupHandler group) // true: vanilla handling skipped
        {
            // A true return makes the prefix skip the vanilla activation for a group that belongs
            // to a panel.
            foreach (var panel in Panels.All)
                if (panel.Group != null && panel.Group == group)
                {
                    if (_active != panel) Focus(gui, panel, false);
                    return true;
                }
            return false;
        }

        internal static bool HandleTabs(InventoryGui gui) // true: vanilla tab handling skipped
        {
            // A panel hidden while focused hands focus back to the inventory grid;
            // SetActiveGroup's postfix then clears _active.
            if (_active != null && !_active.IsShown) Focus(gui, InventoryGroup, false);
            // With neither a panel nor the player grid focused, tabbing is left to the game.
            if (_active == null && !gui.m_inventoryGroup.IsActive) return false;

            var backwards = ZInput.GetButtonDown("JoyTabLeft");
            var forwards = ZInput.GetButtonDown("JoyTabRight");
            if (!backwards && !forwards) return false;

            var order = Order(gui);
            // Boxed ints compare by value in Contains and IndexOf, so vanilla group indexes are
            // found in the mixed list; an active group missing from the order counts as the
            // inventory.
            var current = (object)_active ?? (order.Contains(gui.ActiveGroup) ? gui.ActiveGroup : InventoryGroup);
            // For example, with no chest open and every panel shown, the order is quiver, food
            // bag, inventory, equipment, skills, crafting, so tabbing right from the inventory at
            // index 2 reaches the equipment panel at index 3. If both buttons are down, forwards
            // wins.
            var index = order.IndexOf(current) + (forwards ? 1 : -1);
            if (index < 0 || index >= order.Count) return true; // at the end of the run: skip the vanilla handling as well
            Focus(gui, order[index], true);
            return true;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateGamepad))]
    static class UpdateGamepadPatch
    {
        /// <summary>
        /// A Harmony prefix returning false skips the original, so the vanilla gamepad update is
        /// skipped whenever HandleTabs claims the input.
        /// </summary>
        static bool Prefix(InventoryGui __instance) => !GamepadGroups.HandleTabs(__instance);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetActiveGroup), typeof(UIGroupHandler), typeof(bool))]
    static class SetActiveGroupByHandlerPatch
    {
        /// <summary>
        /// Skips the vanilla activation when the handler belongs to a slot panel.
        /// </summary>
        static bool Prefix(InventoryGui __instance, UIGroupHandler group) => !GamepadGroups.Activate(__instance, group);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetActiveGroup), typeof(int), typeof(bool))]
    static class SetActiveGroupByIndexPatch
    {
        /// <summary>
        /// Any activation by index moves focus to a vanilla group, so panel focus is dropped.
        /// </summary>
        static void Postfix() => GamepadGroups.Release();
    }
}

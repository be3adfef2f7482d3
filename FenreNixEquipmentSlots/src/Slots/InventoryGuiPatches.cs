using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// While an item is dragged from a slot or bag inventory and no container is open, the
    /// container panel stays hidden instead of being updated.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
    internal static class KeepDragPatch
    {
        /// <summary>
        /// With a container open the game's own handling stays in place.
        /// </summary>
        private static bool Prefix(InventoryGui __instance)
        {
            if (__instance.m_currentContainer != null)
            {
                return true;
            }
            if (!SlotRules.IsManaged(__instance.m_dragInventory))
            {
                return true;
            }
            __instance.m_container.gameObject.SetActive(false);
            return false;
        }
    }

    /// <summary>
    /// Shift-click moves items between the character inventory, the equipment slots and the bags.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    internal static class ShiftClickPatch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod)
        {
            if (item == null || mod != InventoryGrid.Modifier.Move)
            {
                return true;
            }
            // Shift-click during a drag or with an open container keeps the game's behaviour.
            if (__instance.m_dragGo != null || __instance.m_currentContainer != null)
            {
                return true;
            }
            var player = Player.m_localPlayer;
            if (player == null)
            {
                return true;
            }
            var inventory = grid.GetInventory();
            if (inventory == EquipmentStorage.Get())
            {
                // Shift-click on an equipment slot item unequips it, which moves it back out.
                // The click flag is cleared so UnequipFlowPatch lets this unequip through.
                DragFlagPatch.Active = false;
                player.ToggleEquipped(item);
                return false;
            }
            if (SlotRules.IsManaged(inventory))
            {
                // From a bag, items return to the character inventory.
                player.GetInventory().MoveItemToThis(inventory, item);
                return false;
            }
            if (grid != __instance.m_playerGrid)
            {
                return true;
            }
            if (EquipmentStorage.IsSlotItem(item))
            {
                player.ToggleEquipped(item);
                return false;
            }
            // Goes through Bags.All in order, so arrows go to the quiver and food to the food bag,
            // whichever accepts the item first.
            foreach (var bag in Bags.All)
            {
                var bagInventory = bag.EquippedInventory();
                if (bagInventory != null && bagInventory.CanAddItem(item, -1))
                {
                    bagInventory.MoveItemToThis(player.GetInventory(), item);
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Set while an inventory click is being handled.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    internal static class DragFlagPatch
    {
        public static bool Active;

        /// <summary>
        /// Runs first so that the flag is already set when the click is handled; the plugin's own
        /// unequips (shift-click, drop out of the slots) clear it before they toggle.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix()
        {
            Active = true;
        }

        /// <summary>
        /// A finalizer runs even when the click handler throws, so the flag is never left set.
        /// </summary>
        private static void Finalizer()
        {
            Active = false;
        }
    }
}

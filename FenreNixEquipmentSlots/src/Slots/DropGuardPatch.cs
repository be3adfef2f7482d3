using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// Only the matching kind of item moves between a bag inventory and the character inventory;
    /// dropping the other kind on the grid does nothing.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
    internal static class DropGuardPatch
    {
        private static bool Prefix(InventoryGrid __instance, Inventory fromInventory, ItemDrop.ItemData item, Vector2i pos, ref bool __result)
        {
            var player = Player.m_localPlayer;
            var grid = __instance.GetInventory();
            var equipment = EquipmentStorage.Get();
            // Drops onto or out of the equipment slots equip or unequip the item.
            if (player != null && equipment != null && (grid == equipment || fromInventory == equipment))
            {
                var character = player.GetInventory();
                // Into the slots, only from the character inventory and into an accepting slot;
                // out of them, only into the character inventory.
                var handled = grid == equipment
                                  ? fromInventory == character && SlotRules.Get(equipment).Accepts(item, pos.x, pos.y)
                                  : grid == character;
                if (handled)
                {
                    DragFlagPatch.Active = false;
                    player.ToggleEquipped(item);
                }
                __result = handled;
                return false;
            }

            var toRule = SlotRules.Get(grid);
            var fromRule = SlotRules.Get(fromInventory);
            if (toRule == null && fromRule == null)
            {
                return true;
            }
            // The dropped item must fit the target cell.
            var rejected = toRule != null && !toRule.Accepts(item, pos.x, pos.y);
            if (!rejected && fromRule != null)
            {
                // A drop onto an occupied cell swaps items, so the displaced item must fit the
                // origin cell in the source inventory.
                var swap = grid.GetItemAt(pos.x, pos.y);
                // Dropping an item on its own cell is not a swap.
                rejected = swap != null && swap != item && !fromRule.Accepts(swap, item.m_gridPos.x, item.m_gridPos.y);
            }
            if (!rejected)
            {
                return true;
            }
            __result = false;
            return false;
        }
    }
}

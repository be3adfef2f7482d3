/*
 * Enforces, through Harmony prefixes on Inventory.CanAddItem and the three AddItem overloads, the
 * rule that SlotRules.Get returns for an inventory. Inventories without a rule run the game's code
 * unchanged. A rejected item sets the result to false and skips the original. The position-less
 * AddItem also places items for the equipment inventory into a cell from
 * EquipmentStorage.FindFreeSlot. It does this through the x/y overload, whose own prefix checks
 * the rule again for that cell.
 */
using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// Slot and bag inventories only take the items their rule accepts.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.CanAddItem), new System.Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
    internal static class CanAddItemRulePatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            var rule = SlotRules.Get(__instance);
            if (rule == null || rule.CanAcceptAnywhere(__instance, item))
            {
                return true;
            }
            __result = false;
            return false;
        }
    }

    /// <summary>
    /// Adding without a position: the equipment slots pick the free slot that fits the item.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new System.Type[] { typeof(ItemDrop.ItemData) })]
    internal static class AddItemRulePatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            var rule = SlotRules.Get(__instance);
            if (rule == null)
            {
                return true;
            }
            if (!rule.CanAcceptAnywhere(__instance, item))
            {
                __result = false;
                return false;
            }
            // Ruled inventories other than the equipment slots, such as bags, keep the game's own
            // placement once the item is accepted.
            if (__instance != EquipmentStorage.Get())
            {
                return true;
            }
            var slot = EquipmentStorage.FindFreeSlot(__instance, item);
            // With no free cell the result is false and the original does not run; otherwise the
            // item's whole stack goes into the chosen cell.
            __result = slot.HasValue && __instance.AddItem(item, item.m_stack, slot.Value.x, slot.Value.y, false);
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new System.Type[] { typeof(ItemDrop.ItemData), typeof(Vector2i) })]
    internal static class AddItemAtRulePatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, Vector2i pos, ref bool __result)
        {
            var rule = SlotRules.Get(__instance);
            // The target cell is known here, so Accepts is checked for that cell instead of
            // CanAcceptAnywhere.
            if (rule == null || rule.Accepts(item, pos.x, pos.y))
            {
                return true;
            }
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new System.Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) })]
    internal static class AddItemSlotRulePatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int x, int y, ref bool __result)
        {
            var rule = SlotRules.Get(__instance);
            if (rule == null || rule.Accepts(item, x, y))
            {
                return true;
            }
            __result = false;
            return false;
        }
    }
}

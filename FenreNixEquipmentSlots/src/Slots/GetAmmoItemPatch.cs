/*
 * Makes the local player's inventory act as if it also held the items in the equipment slots and
 * the equipped bags. For the player inventory, ammo lookup prefers quiver arrows. ContainsItem and
 * RemoveItem also search those inventories through Bags.FindOwningInventory, their weight is added
 * to the total, and worn slot items are appended. Any other inventory passes through unchanged.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// Arrows are shot from the player inventory, i.e. from the quiver in the slot.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAmmoItem))]
    internal static class GetAmmoItemPatch
    {
        private static void Postfix(Inventory __instance, string ammoName, ref ItemDrop.ItemData __result)
        {
            if (!SlotRules.IsPlayerInventory(__instance))
            {
                return;
            }
            // With matching arrows in quiver cells 2 and 0, the stack in cell 0 is used; with no
            // match, the game's own choice stays.
            var arrow = Bags.GetFirstArrow(ammoName);
            if (arrow != null)
            {
                __result = arrow;
            }
        }
    }

    /// <summary>
    /// The player inventory counts the items in the equipment slots and the equipped bags as its own.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItem), new System.Type[] { typeof(ItemDrop.ItemData) })]
    internal static class ContainsItemPatch
    {
        private static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // An item the game already found stays found; only misses search the slots and bags.
            if (__result || !SlotRules.IsPlayerInventory(__instance))
            {
                return;
            }
            __result = Bags.FindOwningInventory(item) != null;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), new System.Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
    internal static class RemoveItemPatch
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int amount, ref bool __result)
        {
            if (!SlotRules.IsPlayerInventory(__instance))
            {
                return true;
            }
            var owner = Bags.FindOwningInventory(item);
            if (owner == null)
            {
                return true;
            }
            // Removal runs on the owning inventory and the original is skipped, so the player
            // inventory itself is not changed for that item.
            __result = owner.RemoveItem(item, amount);
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetTotalWeight))]
    internal static class TotalWeightPatch
    {
        private static void Postfix(Inventory __instance, ref float __result)
        {
            if (SlotRules.IsPlayerInventory(__instance))
            {
                __result += Bags.CarriedWeight();
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetWornItems))]
    internal static class WornItemsPatch
    {
        private static void Postfix(Inventory __instance, List<ItemDrop.ItemData> worn)
        {
            if (SlotRules.IsPlayerInventory(__instance))
            {
                Equipment.EquipmentStorage.AddWornItems(worn);
            }
        }
    }
}

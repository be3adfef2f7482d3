/*
 * For the local player, using an item that is in a managed slot or bag inventory toggles its
 * equipped state instead of running the game's use. In bags this applies only to arrows, so food
 * and other items go on to the original UseItem. Items not found in that inventory are left to the
 * game.
 */
using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// Using an item in the equipment slots toggles it; using arrows in the quiver selects them.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    internal static class UseItemPatch
    {
        private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
        {
            if (__instance != Player.m_localPlayer || item == null || !SlotRules.IsManaged(inventory))
            {
                return true;
            }
            if (!inventory.ContainsItem(item))
            {
                return true;
            }
            if (inventory == EquipmentStorage.Get())
            {
                __instance.ToggleEquipped(item);
                return false;
            }
            if (!Bags.IsArrow(item))
            {
                return true;
            }
            __instance.ToggleEquipped(item);
            return false;
        }
    }
}

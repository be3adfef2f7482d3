/*
 * Unequipping a slot item of the local player first moves it out of its slot. If that move fails,
 * the item stays and the original is skipped. A bag stops there, while weapons and arrows go on
 * into the game's unequip.
 */
using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
    internal static class UnequipFlowPatch
    {
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            var player = Player.m_localPlayer;
            if (__instance != player || item == null || !Equipment.EquipmentStorage.IsInSlots(item))
            {
                return true;
            }
            // During an inventory click the item stays in its slot.
            if (DragFlagPatch.Active)
            {
                return false;
            }
            if (!Equipment.EquipmentStorage.MoveOutOfSlot(player, item))
            {
                return false;
            }
            return !Equipment.EquipmentStorage.IsBag(item);
        }
    }
}

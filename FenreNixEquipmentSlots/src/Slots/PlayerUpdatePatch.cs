/*
 * After the game's update of the local player, runs EquipmentStorage.Reconcile and then the food
 * and arrow hotkeys, in that order; other players are skipped.
 */
using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class PlayerUpdatePatch
    {
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }
            EquipmentStorage.Reconcile(__instance);
            Hotkeys.EatFood(__instance);
            Hotkeys.SelectArrows(__instance);
        }
    }
}

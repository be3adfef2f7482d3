/*
 * Before the local player is saved, the equipment storage takes a snapshot; after any player
 * loads, the storage is reset.
 */
using FenreNix.EquipmentSlots.Equipment;
using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    [HarmonyPatch(typeof(Player), "Save")]
    static class SavePatch
    {
        static void Prefix(Player __instance)
        {
            if (__instance == Player.m_localPlayer)
                EquipmentStorage.SaveSnapshot();
        }
    }

    [HarmonyPatch(typeof(Player), "Load")]
    static class LoadPatch
    {
        static void Postfix() => EquipmentStorage.Reset();
    }
}

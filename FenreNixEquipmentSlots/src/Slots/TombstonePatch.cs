using HarmonyLib;
using FenreNix.EquipmentSlots.Equipment;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// On death the slot items go back to the character inventory so they land in the tombstone,
    /// unless the world keeps the inventory or the equipped items.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.CreateTombStone))]
    internal static class TombstonePatch
    {
        private const GlobalKeys KeepInventoryKey = (GlobalKeys)23;
        private const GlobalKeys KeepEquippedKey = (GlobalKeys)19;

        private static void Prefix(Player __instance)
        {
            var zoneSystem = ZoneSystem.instance;
            // Each key is checked alone; with either one set, the slot items stay with the
            // character.
            var keepsInventory = zoneSystem.GetGlobalKey(KeepInventoryKey);
            var keepsEquipped = zoneSystem.GetGlobalKey(KeepEquippedKey);
            EquipmentSlotsPlugin.Log.LogInfo($"Death: world keeps inventory = {keepsInventory}, keeps equipped items = {keepsEquipped}");
            if (keepsInventory || keepsEquipped)
            {
                return;
            }
            // Must run before the tombstone is filled, so the moved items go into it.
            EquipmentStorage.MoveAllToInventory(__instance);
        }
    }
}

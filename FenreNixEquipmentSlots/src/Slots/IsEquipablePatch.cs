/*
 * Lets bag items take part in the game's equip flow for the local player. Bags report as equipable
 * and, while they sit in the slots, as equipped. EquipItem moves a slot item from the character
 * inventory into a slot. After that a bag is only marked equipped, while a weapon or arrow goes on
 * into the game's own equipping.
 */
using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.IsEquipable))]
    internal static class IsEquipablePatch
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref bool __result)
        {
            if (!__result && Equipment.EquipmentStorage.IsBag(__instance))
            {
                __result = true;
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsItemEquiped))]
    internal static class IsItemEquipedPatch
    {
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (__result || __instance != Player.m_localPlayer || !Equipment.EquipmentStorage.IsBag(item))
            {
                return;
            }
            // A bag counts as equipped exactly while it sits in the equipment slots.
            __result = Equipment.EquipmentStorage.IsInSlots(item);
        }
    }

    // Equipping a slot item moves it from the character inventory into its slot. Bags are only
    // held there; weapons and arrows are then equipped as usual.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    internal static class EquipFlowPatch
    {
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
        {
            var player = Player.m_localPlayer;
            if (__instance != player || item == null || !Equipment.EquipmentStorage.IsSlotItem(item))
            {
                return true;
            }
            if (Equipment.EquipmentStorage.IsInSlots(item))
            {
                // A bag in a slot is held on principle; a weapon or an arrow is simply wielded.
                if (!Equipment.EquipmentStorage.IsBag(item))
                {
                    return true;
                }
                __result = false;
                return false;
            }
            // Only an item in the character inventory's own list can move in, and not during an
            // attack or dodge; otherwise nothing changes and the result is false.
            if (!player.GetInventory().m_inventory.Contains(item) || player.InAttack() || player.InDodge())
            {
                __result = false;
                return false;
            }
            if (!Equipment.EquipmentStorage.MoveIntoSlot(player, item))
            {
                __result = false;
                return false;
            }
            if (!Equipment.EquipmentStorage.IsBag(item))
            {
                return true;
            }
            // Bags skip the original, so m_equipped is set here by hand.
            item.m_equipped = true;
            __result = true;
            return false;
        }
    }
}

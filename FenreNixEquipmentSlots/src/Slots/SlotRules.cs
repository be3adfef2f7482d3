/*
 * Associates an ISlotRule with managed inventories and answers whether an inventory is managed or
 * is the local player's own.
 */
using System.Runtime.CompilerServices;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// Holds the ISlotRule registered for each managed inventory.
    /// </summary>
    static class SlotRules
    {
        /// <summary>
        /// Keyed by reference, and entries do not keep an inventory alive; registering the same
        /// inventory twice throws.
        /// </summary>
        static readonly ConditionalWeakTable<Inventory, ISlotRule> Rules = new ConditionalWeakTable<Inventory, ISlotRule>();

        public static void Register(Inventory inventory, ISlotRule rule) => Rules.Add(inventory, rule);

        public static ISlotRule Get(Inventory inventory) =>
            inventory != null && Rules.TryGetValue(inventory, out var rule) ? rule : null;

        public static bool IsManaged(Inventory inventory) => Get(inventory) != null;

        public static bool IsPlayerInventory(Inventory inventory) =>
            Player.m_localPlayer != null && inventory == Player.m_localPlayer.GetInventory();
    }
}

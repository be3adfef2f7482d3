namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>Decides which items an inventory grid accepts, cell by cell.</summary>
    internal interface ISlotRule
    {
        /// <summary>
        /// Called for a specific cell; x and y are grid coordinates.
        /// </summary>
        bool Accepts(ItemDrop.ItemData item, int x, int y);
        /// <summary>
        /// True when the item could be placed somewhere in this inventory right now.
        /// </summary>
        bool CanAcceptAnywhere(Inventory inventory, ItemDrop.ItemData item);
    }

    /// <summary>Where the equipment panel sits relative to the inventory.</summary>
    internal enum PanelPlacement
    {
        RightOfInventory,
        BelowInventoryLeft,
        BelowInventoryRight,
    }
}

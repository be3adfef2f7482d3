namespace FenreNix.EquipmentSlots.Slots
{
    static class Hotkeys
    {
        /// <summary>Equips the arrows in the given quiver slot and shows their name and count.</summary>
        public static void SelectArrow(Player player, int slot)
        {
            // Arrows sit in row 0 of the quiver; slot is the column. An unequipped quiver or an
            // empty slot returns before anything is equipped.
            var arrow = Bags.Quiver.EquippedInventory()?.GetItemAt(slot, 0);
            if (arrow == null) return;
            // Equipping again is skipped because EquipItem may toggle an item that is already
            // equipped.
            if (!player.IsItemEquiped(arrow))
                player.EquipItem(arrow);
            var name = Localization.instance.Localize(arrow.m_shared.m_name);
            player.Message(MessageHud.MessageType.TopLeft, $"Arrows: {name} ({arrow.m_stack})");
        }

        /// <summary>Selects the quiver slot of the first arrow key pressed.</summary>
        public static void SelectArrows(Player player)
        {
            if (!player.TakeInput()) return;
            var bindings = EquipmentSlotsPlugin.ArrowBindings;
            for (var i = 0; i < bindings.Length; i++)
            {
                // Only the first pressed key counts, so pressing two arrow keys at once never
                // selects twice.
                if (bindings[i].IsDown())
                {
                    SelectArrow(player, i);
                    return;
                }
            }
        }

        /// <summary>Eats from the food-bag slot the eat keys map to, if the food bag is equipped.</summary>
        public static void EatFood(Player player)
        {
            if (!player.TakeInput()) return;
            var inventory = Bags.Foodbag.EquippedInventory();
            if (inventory == null) return;
            var bindings = EquipmentSlotsPlugin.EatBindings;
            for (var i = 0; i < bindings.Length; i++)
            {
                // The eat key index is the food-bag column, so key 1 eats from column 0.
                if (!bindings[i].IsDown()) continue;
                var item = inventory.GetItemAt(i, 0);
                EquipmentSlotsPlugin.Log.LogInfo($"Eat key {i + 1} pressed, food: {item?.m_shared.m_name ?? "none in this slot"}");
                if (item != null)
                    player.UseItem(inventory, item, true);
                // Returns after the first pressed key even when its slot is empty, so one press
                // eats at most one item.
                return;
            }
        }
    }
}

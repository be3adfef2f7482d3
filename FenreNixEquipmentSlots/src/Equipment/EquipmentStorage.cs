using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using FenreNix.EquipmentSlots.Slots;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Equipment
{
    /// <summary>
    /// Eight equipment slots in a 2x4 grid: head, back, chest, accessory, legs, trinket and the
    /// two bag slots. The contents persist as an inventory blob in the player's custom data.
    /// </summary>
    internal static class EquipmentStorage
    {
        public const int Columns = 2;
        public const int Rows = 4;

        /// <summary>
        /// Keys into the player's and items' custom data; renaming them orphans data that is
        /// already saved.
        /// </summary>
        private const string DataKey = "sylelix.equip.inv";
        private const string PendingKey = "sylelix.equip.pending";

        // Row-major, two slots per row.
        private enum Slot { Head, Back, Chest, Accessory, Legs, Trinket, Quiver, Foodbag }

        private static readonly Slot[] Layout =
        {
            Slot.Head, Slot.Back, Slot.Chest, Slot.Accessory,
            Slot.Legs, Slot.Trinket, Slot.Quiver, Slot.Foodbag,
        };

        public static readonly string[] Titles =
            { "Head", "Back", "Chest", "Accessory", "Legs", "Trinket", "Quiver", "Food bag" };

        private static Player _owner;
        private static Inventory _inventory;

        private static bool Fits(Slot slot, ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            switch (slot)
            {
                case Slot.Head: return type == ItemDrop.ItemData.ItemType.Helmet;
                case Slot.Back: return type == ItemDrop.ItemData.ItemType.Shoulder;
                case Slot.Chest: return type == ItemDrop.ItemData.ItemType.Chest;
                case Slot.Accessory: return type == ItemDrop.ItemData.ItemType.Utility;
                case Slot.Legs: return type == ItemDrop.ItemData.ItemType.Legs;
                case Slot.Trinket: return type == ItemDrop.ItemData.ItemType.Trinket;
                case Slot.Quiver: return Bags.Quiver.IsBag(item);
                case Slot.Foodbag: return Bags.Foodbag.IsBag(item);
                default: return false;
            }
        }

        public static Inventory Get()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return null;
            // The inventory is cached per local player, so a new player object rebuilds it from
            // saved data.
            if (_inventory != null && _owner == player) return _inventory;

            _owner = player;
            _inventory = new Inventory("Equipment", null, Columns, Rows);
            // The rule must be registered before Load, so loaded items are held to the same
            // per-cell checks.
            SlotRules.Register(_inventory, new Rule());

            if (player.m_customData.TryGetValue(DataKey, out string data) && !string.IsNullOrEmpty(data))
            {
                try
                {
                    // On a corrupt blob the error is logged and the slots stay empty rather than
                    // failing the load.
                    _inventory.Load(new ZPackage(data));
                }
                catch (Exception e)
                {
                    EquipmentSlotsPlugin.Log.LogError($"Could not load equipment slots: {e}");
                }
            }

            EquipmentSlotsPlugin.Log.LogInfo($"Equipment slots loaded: {_inventory.NrOfItems()} item(s), saved data present: {player.m_customData.ContainsKey(DataKey)}");
            // Subscribed after the load, so loading itself does not trigger a save.
            _inventory.m_onChanged += SaveSnapshot;
            return _inventory;
        }

        public static void SaveSnapshot()
        {
            if (_inventory == null || _owner == null) return;
            var pkg = new ZPackage();
            _inventory.Save(pkg);
            // The snapshot goes into the owner's custom data, so it is saved along with the
            // player.
            _owner.m_customData[DataKey] = pkg.GetBase64();
        }

        public static void Reset()
        {
            _inventory = null;
            _owner = null;
        }

        /// <summary>First item in the equipment slots meeting the predicate.</summary>
        public static ItemDrop.ItemData FindItem(Func<ItemDrop.ItemData, bool> predicate)
        {
            var inventory = Get();
            return inventory is null ? null : inventory.GetAllItems().FirstOrDefault(predicate);
        }

        public static bool IsInSlots(ItemDrop.ItemData item) => item != null && Get() != null && Get().GetAllItems().Contains(item);

        public static bool IsSlotItem(ItemDrop.ItemData item) => item != null && SlotFor(item) != null;

        public static bool IsBag(ItemDrop.ItemData item) => Bags.Quiver.IsBag(item) || Bags.Foodbag.IsBag(item);

        /// <summary>Which slot an item belongs in, by its inherent kind.</summary>
        public static Vector2i? SlotFor(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared.m_questItem) return null;
            for (int i = 0; i < Layout.Length; i++)
            {
                // Row-major: index 6 (Quiver) maps to column 0, row 3.
                if (Fits(Layout[i], item)) return new Vector2i(i % Columns, i / Columns);
            }
            return null;
        }

        /// <summary>A suitable slot the item could move into right now, or null if none is free or it fits nowhere.</summary>
        public static Vector2i? FindFreeSlot(Inventory inventory, ItemDrop.ItemData item)
        {
            Vector2i? slot = SlotFor(item);
            // Only the item's own slot is considered, so an occupied slot means null even when
            // other slots are free.
            return slot != null && inventory.GetItemAt(slot.Value.x, slot.Value.y) == null ? slot : null;
        }

        private static void Transfer(Inventory from, Inventory to, ItemDrop.ItemData item, Vector2i position)
        {
            // Edits the raw item lists to avoid stacking and placement logic; both sides must be
            // told of the change afterward.
            from.m_inventory.Remove(item);
            item.m_gridPos = position;
            to.m_inventory.Add(item);
            from.Changed(false, false);
            to.Changed(false, false);
        }

        /// <summary>Moves an inventory item into its equipment slot, swapping with whatever is in the slot.</summary>
        public static bool MoveIntoSlot(Player player, ItemDrop.ItemData item)
        {
            Inventory mine = Get();
            Vector2i? target = SlotFor(item);
            if (mine == null || target == null) return false;

            Inventory backpack = player.GetInventory();
            ItemDrop.ItemData occupant = mine.GetItemAt(target.Value.x, target.Value.y);
            if (occupant == null)
            {
                Transfer(backpack, mine, item, target.Value);
                return true;
            }

            // Swap: the slot's occupant steps back out into the backpack, ours takes its place.
            Vector2i backpackPos = item.m_gridPos;
            backpack.m_inventory.Remove(item);
            mine.m_inventory.Remove(occupant);
            if (IsBag(occupant)) occupant.m_equipped = false;
            occupant.m_gridPos = backpackPos;
            backpack.m_inventory.Add(occupant);
            item.m_gridPos = target.Value;
            mine.m_inventory.Add(item);
            backpack.Changed(false, false);
            mine.Changed(false, false);
            return true;
        }

        /// <summary>Moves one of our items to the player's inventory.</summary>
        public static bool MoveOutOfSlot(Player player, ItemDrop.ItemData item)
        {
            Inventory mine = Get();
            if (mine == null) return false;

            Inventory backpack = player.GetInventory();
            Vector2i target = backpack.FindEmptySlot(false);
            if (target.x < 0)
            {
                player.Message(MessageHud.MessageType.Center, "Inventory full");
                return false;
            }

            // Bags only count as worn while they sit in their slot.
            if (IsBag(item)) item.m_equipped = false;
            Transfer(mine, backpack, item, target);
            return true;
        }

        /// <summary>Moves every slotted item into the player's inventory.</summary>
        public static void MoveAllToInventory(Player player)
        {
            Inventory mine = Get();
            if (mine == null) return;

            Inventory backpack = player.GetInventory();
            foreach (ItemDrop.ItemData item in mine.GetAllItems().ToList())
            {
                // The mark lets Reconcile seat the item back into its slot.
                item.m_customData[PendingKey] = "1";
                if (IsBag(item)) item.m_equipped = false;
                Vector2i free = backpack.FindEmptySlot(false);
                // With the backpack full, the item is still placed at 0,0 and may overlap another
                // item there.
                Transfer(mine, backpack, item, free.x >= 0 ? free : new Vector2i(0, 0));
            }
        }

        /// <summary>Seats marked and worn inventory items into free slots, keeps everything in our
        /// slots worn, and unequips worn items the player's inventory doesn't contain.</summary>
        public static void Reconcile(Player player)
        {
            Inventory mine = Get();
            // Nothing runs while the player is dead, so worn gear is not moved or unequipped then.
            if (mine == null || player.IsDead()) return;
            Inventory backpack = player.GetInventory();

            // Items marked by MoveAllToInventory go back to their slot.
            foreach (ItemDrop.ItemData item in backpack.GetAllItems().ToList())
            {
                // Remove returns true only when the mark was present, and it clears the mark
                // whatever happens next.
                if (item.m_customData.Remove(PendingKey))
                {
                    Vector2i? free = FindFreeSlot(mine, item);
                    if (free != null) Transfer(backpack, mine, item, free.Value);
                }
            }

            // Equipped straight from the main inventory: keep it worn, seated in our slots.
            foreach (ItemDrop.ItemData mainItem in WornItems(player))
            {
                if (mainItem is not null && backpack.m_inventory.Contains(mainItem))
                {
                    Vector2i? free = FindFreeSlot(mine, mainItem);
                    if (free != null) Transfer(backpack, mine, mainItem, free.Value);
                }
            }

            // Everything in our slots is worn.
            foreach (ItemDrop.ItemData item in mine.GetAllItems())
            {
                // Bags are not real equipment for the game, so only their flag is set.
                if (IsBag(item)) item.m_equipped = true;
                else if (!player.IsItemEquiped(item)) player.EquipItem(item, triggerEquipEffects: false);
            }
            foreach (ItemDrop.ItemData wornItem in WornItems(player))
            {
                // Anything worn that has left the backpack but is not in our slots is unequipped
                // here.
                if (wornItem != null && !backpack.ContainsItem(wornItem)) player.UnequipItem(wornItem, triggerEquipEffects: false);
            }
        }

        private static ItemDrop.ItemData[] WornItems(Player player) => new[]
        {
            player.m_helmetItem, player.m_chestItem, player.m_legItem, player.m_shoulderItem, player.m_utilityItem, player.m_trinketItem,
        };

        /// <summary>Appends the worn items in our slots to the list.</summary>
        public static void AddWornItems(List<ItemDrop.ItemData> worn)
        {
            Inventory mine = Get();
            if (mine == null) return;
            var equippedInSlots = new List<ItemDrop.ItemData>();
            mine.GetWornItems(equippedInSlots);
            worn.AddRange(equippedInSlots);
        }

        private sealed class Rule : ISlotRule
        {
            public bool Accepts(ItemDrop.ItemData item, int x, int y)
            {
                int index = y * Columns + x;
                // Coordinates outside the grid are rejected, and quest items are never accepted.
                return item != null && !item.m_shared.m_questItem && index >= 0 && index < Layout.Length
                    && Fits(Layout[index], item);
            }

            public bool CanAcceptAnywhere(Inventory inventory, ItemDrop.ItemData item)
                => FindFreeSlot(inventory, item) != null;
        }
    }
}

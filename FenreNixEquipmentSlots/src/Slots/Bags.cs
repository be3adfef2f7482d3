using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Slots
{
    internal static class Bags
    {
        /// <summary>
        /// The data keys must stay unchanged, or saved bag contents are no longer found.
        /// </summary>
        public static readonly BagType Quiver = new BagType(
            "NathansQuiver", "sylelix.quiver.inv", "Quiver", 3,
            IsArrow);

        public static readonly BagType Foodbag = new BagType(
            "NathansFoodbag", "sylelix.foodbag.inv", "Food bag", 3,
            IsFood);

        /// <summary>
        /// Order matters: shift-click fills the quiver before the food bag, and ownership lookups
        /// try it first.
        /// </summary>
        public static IEnumerable<BagType> All => new BagType[] { Quiver, Foodbag };

        // Everything shot from the quiver: ammunition whose ammo type contains "arrow". Bolts and
        // harpoons are ammunition as well, but they are not what the quiver is the slot for.
        public static bool IsArrow(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return false;
            }
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                    var ammoType = item.m_shared.m_ammoType;
                    // Matching by substring lets any ammo type containing "arrow", in any case,
                    // count as an arrow.
                    return ammoType != null && ammoType.IndexOf("arrow", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }

        // Everything eatable: a consumable that gives health, stamina or eitr.
        public static bool IsFood(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
            {
                return false;
            }
            var shared = item.m_shared;
            // A consumable with no health, stamina or eitr value is not food here.
            return shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;
        }

        /// <summary>
        /// The leftmost arrows of the given ammo type in the equipped quiver.
        /// </summary>
        public static ItemDrop.ItemData GetFirstArrow(string ammoType)
        {
            var inv = Quiver.EquippedInventory();
            if (inv == null)
            {
                return null;
            }
            // The bag is a single row, so the lowest x is the leftmost slot; the ammo type has to
            // match exactly, case included.
            return inv.GetAllItems()
                .OrderBy(i => i.m_gridPos.x)
                .FirstOrDefault(i => i.m_shared.m_ammoType == ammoType);
        }

        /// <summary>
        /// The inventory - equipment slots or bag - that holds the item object.
        /// </summary>
        public static Inventory FindOwningInventory(ItemDrop.ItemData item)
        {
            // The equipment slots are searched before the bags.
            var equipment = Equipment.EquipmentStorage.Get();
            // Contains compares item objects, so an equal stack elsewhere does not match.
            if (equipment != null && equipment.GetAllItems().Contains(item))
            {
                return equipment;
            }
            foreach (var bag in All)
            {
                var inv = bag.EquippedInventory();
                if (inv != null && inv.GetAllItems().Contains(item))
                {
                    return inv;
                }
            }
            return null;
        }

        /// <summary>
        /// Only equipped bags count; a bag in the character inventory adds its own item weight but
        /// not its contents.
        /// </summary>
        public static float CarriedWeight()
        {
            var weight = Equipment.EquipmentStorage.Get()?.GetTotalWeight() ?? 0f;
            foreach (var bag in All)
            {
                weight += bag.EquippedInventory()?.GetTotalWeight() ?? 0f;
            }
            return weight;
        }
    }
}

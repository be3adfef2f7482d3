/*
 * Describes one kind of bag item, matched by drop prefab name, and gives each bag item a one-row
 * Inventory with Slots cells. GetInventory builds that inventory once per item and fills it from a
 * base64 ZPackage kept in the item's custom data. It also adds a change handler that writes the
 * contents back and saves the equipment snapshot, so the custom data follows every change. As an
 * ISlotRule, the same object decides which items the bag takes, whatever the cell.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// A bag that lives in an equipment slot and keeps its contents in the item's custom data.
    /// </summary>
    internal sealed class BagType : ISlotRule
    {
        /// <summary>
        /// Keyed weakly on the item object, so each bag item has one inventory and the entry can go
        /// away with the item. Two bags of the same prefab still get separate inventories.
        /// </summary>
        private readonly ConditionalWeakTable<ItemDrop.ItemData, Inventory> _cache = new ConditionalWeakTable<ItemDrop.ItemData, Inventory>();
        private readonly string _dataKey;
        private readonly Func<ItemDrop.ItemData, bool> _accepts;

        public readonly string PrefabName;
        public readonly string Title;
        public readonly int Slots;

        public BagType(string prefabName, string dataKey, string title, int slots, Func<ItemDrop.ItemData, bool> accepts)
        {
            PrefabName = prefabName;
            _dataKey = dataKey;
            Title = title;
            Slots = slots;
            _accepts = accepts;
        }

        public bool IsBag(ItemDrop.ItemData item) => item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == PrefabName;

        public bool Accepts(ItemDrop.ItemData item, int x, int y) => _accepts(item);
        public bool CanAcceptAnywhere(Inventory inventory, ItemDrop.ItemData item) => _accepts(item);

        /// <summary>
        /// The bag's slot inventory in the state it was last saved in.
        /// </summary>
        public Inventory GetInventory(ItemDrop.ItemData bag)
        {
            if (_cache.TryGetValue(bag, out var inv))
            {
                return inv;
            }
            inv = new Inventory(Title, null, Slots, 1);
            // Registering makes SlotRules.Get return this bag type for the new inventory, which
            // the AddItem and drop patches rely on.
            SlotRules.Register(inv, this);
            if (bag.m_customData.TryGetValue(_dataKey, out var data) && !string.IsNullOrEmpty(data))
            {
                try
                {
                    inv.Load(new ZPackage(data));
                }
                catch (System.Exception e)
                {
                    // Unreadable contents: start empty.
                    EquipmentSlotsPlugin.Log.LogError($"Could not load {Title} contents, starting empty: {e}");
                }
            }
            EquipmentSlotsPlugin.Log.LogInfo($"{Title} contents loaded: {inv.NrOfItems()} stack(s)");
            // Write the contents back into the bag item on every change.
            inv.m_onChanged += () =>
            {
                var pkg = new ZPackage();
                inv.Save(pkg);
                bag.m_customData[_dataKey] = pkg.GetBase64();
                Equipment.EquipmentStorage.SaveSnapshot();
            };
            // A cached inventory returns early above, so the change handler is attached only once
            // per bag item.
            _cache.Add(bag, inv);
            return inv;
        }

        public ItemDrop.ItemData FindEquipped() => Equipment.EquipmentStorage.FindItem(IsBag);

        public Inventory EquippedInventory()
        {
            var item = FindEquipped();
            return item == null ? null : GetInventory(item);
        }
    }
}

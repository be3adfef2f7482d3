/*
 * Builds and registers the craftable food bag item. CreateItem clones a base prefab and swaps in
 * the pouch mesh from FoodbagMesh, using QuiverFeature's model and sprite helpers. It then
 * rewrites the clone's shared item data and hands the prefab and its recipe to Jotunn's item
 * manager. QuiverFeature.RegisterPrefabs calls it after the quiver, once vanilla prefabs are
 * available to clone.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using FenreNix.EquipmentSlots.Quiver;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Foodbag
{
    /// <summary>The food bag: a soft leather pouch of food slots, held in its own equipment slot.</summary>
    internal static class FoodbagFeature
    {
        public static void CreateItem()
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(Slots.Bags.Foodbag.PrefabName, "LeatherScraps");
            QuiverFeature.ApplyModel(prefab, FoodbagMesh.Build());

            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // Misc matches none of the armour types that EquipmentStorage.Fits checks, so only the
            // bag checks can seat this item in a slot.
            shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            shared.m_maxStackSize = 1;
            shared.m_equipDuration = 1f;
            shared.m_weight = 1f;
            // The icon comes from an embedded image decoded through QuiverFeature.LoadSprite,
            // which throws if the resource name is not in the assembly.
            shared.m_icons = new Sprite[] { QuiverFeature.LoadSprite("foodbag_icon.png") };

            var config = new ItemConfig();
            config.Name = "Food bag";
            config.Description = "A leather pouch with three food slots. " +
                "Put it in the food bag equipment slot to use it; eat the food in its slots with the food hotkeys.";
            config.CraftingStation = "piece_workbench";
            config.MinStationLevel = 1;
            config.AddRequirement("LeatherScraps", 5, 0);

            ItemManager.Instance.AddItem(new CustomItem(prefab, false, config));
        }
    }

    /// <summary>
    /// The food bag model, built with the quiver's mesh builder and atlas: a leather pouch
    /// tied at the neck with a dark band.
    /// </summary>
    internal static class FoodbagMesh
    {
        /// <summary>
        /// Stacks shapes from bottom to top. A bottom-capped body widens from radius 0.048 to 0.064
        /// between y -0.06 and 0, and a shoulder narrows to 0.040 by y 0.045. A closed dark band
        /// sits at the neck, and an open mouth flares to 0.062 with a dark disc just under its top
        /// at y 0.088. ToMesh multiplies all of these by 4.25.
        /// </summary>
        public static Mesh Build()
        {
            var builder = new QuiverMesh.Builder();

            builder.Prism(-0.06f, 0f, 0.048f, 0.064f, QuiverMesh.Leather, capBottom: true, capTop: false);
            builder.Prism(0f, 0.045f, 0.064f, 0.040f, QuiverMesh.Leather, capBottom: false, capTop: false);
            builder.Prism(0.035f, 0.058f, 0.042f, 0.046f, QuiverMesh.DarkLeather, capBottom: true, capTop: true);
            builder.Prism(0.058f, 0.090f, 0.040f, 0.062f, QuiverMesh.Leather, capBottom: false, capTop: false);
            builder.Disc(0.088f, 0.050f, QuiverMesh.DarkLeather);

            return builder.ToMesh("NathansFoodbag");
        }
    }
}

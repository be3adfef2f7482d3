/*
 * xUnit tests that drive the equipment-slots mod through a freshly reset game world and check what
 * ends up in the player's inventory, the mod's slot grid (Gear) and the quiver and food bag
 * inventories. Equipping an item moves it out of the player's inventory into a cell fixed by its
 * kind. The grid is two columns wide and filled row-major, and the two bags keep their contents
 * with the bag item. The tests cover config and item setup, equip and unequip, weight, save and
 * load, bag rules, shift-click and drag moves, ammo and food use, and death. Gear, Bags and Panels
 * are static and shared, so each test starts from World.Fresh and the class runs serially with the
 * other "Game" tests.
 */
using System.Collections.Generic;
using System.Linq;
using FenreNix.EquipmentSlots;
using FenreNix.EquipmentSlots.Equipment;
using FenreNix.EquipmentSlots.Slots;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace FenreNix.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one at a time, which these tests need because they
    /// all mutate the same static world, input state and Gear.
    /// </summary>
    [Collection("Game")]
    public class EquipmentSlotsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this field resets the world before each
        /// test.
        /// </summary>
        readonly Player player = World.Fresh();

        Inventory Inv => player.GetInventory();
        static Inventory Gear => EquipmentStorage.Get();

        /// <summary>
        /// Gives the prefab and uses it from the player's own inventory with the flag set; the
        /// tests below expect this to leave the item in its Gear cell.
        /// </summary>
        ItemDrop.ItemData Equip(string prefab)
        {
            var item = World.Give(prefab);
            player.UseItem(Inv, item, true);
            return item;
        }

        // Dies, takes the tombstone's inventory and removes the tombstone again.
        Inventory Die()
        {
            player.OnDeath();
            var tomb = GameObject.Find("Player_tombstone");
            var inventory = tomb.GetComponent<Container>().GetInventory();
            // Destroyed at once rather than with Destroy, whose removal waits for the engine loop,
            // so a second Die in the same test finds only its own tombstone by name.
            Object.DestroyImmediate(tomb);
            // Cleared so the same player can act and die again in the same test.
            player.m_dead = false;
            return inventory;
        }

        [Fact]
        public void LoadBindsConfigRegistersSixHotkeysAndSetsUpItems()
        {
            Assert.True(EquipmentSlotsPlugin.Enabled.Value);
            // The first line expects the three default eat keys; the second reads the third arrow
            // key as its main key followed by its modifiers, Alpha3 then LeftAlt.
            Assert.Equal(new[] { KeyCode.Z, KeyCode.V, KeyCode.B }, EquipmentSlotsPlugin.EatKeys.Select(k => k.Value.MainKey));
            Assert.Equal(new[] { KeyCode.Alpha3, KeyCode.LeftAlt }, EquipmentSlotsPlugin.ArrowKeys[2].Value.Modifiers.Prepend(EquipmentSlotsPlugin.ArrowKeys[2].Value.MainKey));
            // Six registered bindings means all three eat keys and all three arrow keys were
            // registered.
            Assert.Equal(6, EquipmentSlotsPlugin.EatBindings.Concat(EquipmentSlotsPlugin.ArrowBindings).Count(b => b.Registered));
            Assert.True(Harmony.HasAnyPatches(EquipmentSlotsPlugin.PluginGuid));
            Assert.NotNull(ObjectDB.instance.GetItemPrefab("NathansFoodbag"));
        }

        [Fact]
        public void QuiverAndFoodBagAreLeatherScrapClonesWithOwnModelIconsAndRecipes()
        {
            var db = ObjectDB.instance;
            // Each row holds the prefab, expected display name, weight, workbench level and the
            // recipe's needs written as prefab:amount in recipe order.
            foreach (var (prefab, name, weight, level, needs) in new[]
            {
                ("NathansQuiver", "Quiver", 2f, 2, "LeatherScraps:15 DeerHide:10 TrollHide:5"),
                ("NathansFoodbag", "Food bag", 1f, 1, "LeatherScraps:5"),
            })
            {
                var go = db.GetItemPrefab(prefab);
                var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
                // A stack size of one keeps every bag a separate item with its own contents.
                Assert.Equal((name, ItemDrop.ItemData.ItemType.Misc, weight, 1), (shared.m_name, shared.m_itemType, shared.m_weight, shared.m_maxStackSize));
                Assert.Equal(64, shared.m_icons.Single().texture.width);
                var filter = go.GetComponentsInChildren<MeshFilter>(true).Single();
                Assert.Equal(prefab, filter.sharedMesh.name);
                var texture = filter.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
                Assert.Equal((64, FilterMode.Point), (texture.width, texture.filterMode));
                var recipe = db.GetRecipe(go.GetComponent<ItemDrop>().m_itemData);
                Assert.Equal(("piece_workbench", level), (recipe.m_craftingStation, recipe.m_minStationLevel));
                Assert.Equal(needs, string.Join(" ", recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount)));
            }
            // The leather scraps they are cloned from must keep their own name, type, weight,
            // stack size, mesh and untextured material, so the cloning left the source unchanged.
            var scraps = db.GetItemPrefab("LeatherScraps");
            var s = scraps.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(("Leather scraps", ItemDrop.ItemData.ItemType.Material, 0.5f, 50), (s.m_name, s.m_itemType, s.m_weight, s.m_maxStackSize));
            Assert.Equal("LeatherScraps", scraps.GetComponentInChildren<MeshFilter>(true).sharedMesh.name);
            Assert.Null(scraps.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.mainTexture);

            // Exactly the recipe's amounts are given, so crafting uses everything and Single then
            // proves only the quiver is left.
            World.Give("LeatherScraps", 15);
            World.Give("DeerHide", 10);
            World.Give("TrollHide", 5);
            Assert.True(player.CraftItem(db.GetRecipe(db.GetItemPrefab("NathansQuiver").GetComponent<ItemDrop>().m_itemData)));
            Assert.Equal("NathansQuiver", Inv.GetAllItems().Single().m_dropPrefab.name);
        }

        [Fact]
        public void EquippingMovesItemsIntoTheirSlotWornSwappingAndUnequippingMovesThemBack()
        {
            var helmet = Equip("HelmetLeather");
            // Equipping takes the helmet out of the player's grid and puts it in Gear cell (0, 0).
            Assert.Same(helmet, Gear.GetItemAt(0, 0));
            Assert.DoesNotContain(helmet, Inv.m_inventory);
            // The worn state is checked only after three engine frames.
            GameHost.Frames(3);
            Assert.Same(helmet, player.m_helmetItem);
            Assert.True(helmet.m_equipped);

            var other = World.Give("HelmetLeather");
            // Equipping a second helmet swaps: the new one takes the cell and is worn, and the old
            // one goes back to the inventory unequipped.
            Assert.True(player.EquipItem(other));
            Assert.Same(other, Gear.GetItemAt(0, 0));
            Assert.Same(other, player.m_helmetItem);
            Assert.Equal(new[] { helmet }, Inv.m_inventory);
            Assert.False(helmet.m_equipped);

            // Using the worn helmet again unequips it, so both helmets end in the player's
            // inventory.
            player.UseItem(Inv, other, true);
            Assert.Empty(Gear.GetAllItems());
            Assert.Null(player.m_helmetItem);
            Assert.Equal(2, Inv.m_inventory.Count);
        }

        [Fact]
        public void EachKindGoesToItsOwnCellRowMajor()
        {
            var helmet = World.Give("HelmetLeather");
            // A cell only takes its own kind: the helmet is refused at (1, 0), and a quest key and
            // a bow have no cell at all.
            Assert.False(Gear.AddItem(helmet, new Vector2i(1, 0)));
            Assert.False(Gear.AddItem(World.Give("QuestKey")));
            Assert.False(Gear.CanAddItem(World.Give("Bow")));
            // Kinds in cell order; index i sits at (i % 2, i / 2), so the quiver (index 6) is at
            // (0, 3) and the food bag at (1, 3).
            var kinds = new[] { "HelmetLeather", "CapeDeerHide", "ArmorLeatherChest", "BeltStrength", "ArmorLeatherLegs", "TrinketStone", "NathansQuiver", "NathansFoodbag" };
            // Equipping in reverse order shows that the cell depends on the kind and not on the
            // order of equipping.
            foreach (var kind in kinds.Reverse()) Equip(kind);
            Assert.Equal(kinds, Enumerable.Range(0, 8).Select(i => Gear.GetItemAt(i % 2, i / 2).m_dropPrefab.name));
            GameHost.Frames(1);
            // Only six kinds have a vanilla worn field; each of those fields must hold the very
            // item stored in Gear.
            Assert.Equal(6, new[] { player.m_helmetItem, player.m_shoulderItem, player.m_chestItem, player.m_utilityItem, player.m_legItem, player.m_trinketItem }.Count(Gear.m_inventory.Contains));
        }

        [Fact]
        public void UnequippingWithAFullInventoryShowsInventoryFullAndKeepsTheItemWorn()
        {
            var cape = Equip("CapeDeerHide");
            // Enough stone to leave the player's grid no free cell for the cape.
            World.Give("Stone", 1600);
            player.UnequipItem(cape);
            Assert.Equal("Inventory full", World.LastMessage);
            // The cape stays in cell (1, 0), index 1 in row-major order, and stays worn.
            Assert.Same(cape, Gear.GetItemAt(1, 0));
            Assert.Same(cape, player.m_shoulderItem);
        }

        [Fact]
        public void SlotAndBagItemsCountTowardWeightAndWornItems()
        {
            var chest = Equip("ArmorLeatherChest");
            var quiver = Equip("NathansQuiver");
            Bags.Quiver.EquippedInventory().AddItem("ArrowWood", 50);
            World.Give("Stone", 10);
            // The expected total covers the chest armor, the quiver with its 50 arrows and the 10
            // stones, so Gear and bag contents add to the player's weight; compared to three
            // decimals.
            Assert.Equal(32f, Inv.GetTotalWeight(), 3);
            var worn = new List<ItemDrop.ItemData>();
            Inv.GetWornItems(worn);
            // Slot items count as worn even though neither lies in the player's grid.
            Assert.Equal(new[] { chest, quiver }, worn);
        }

        [Fact]
        public void SaveThenLoadBringsBackTheSlotsAndBagContents()
        {
            var helmet = Equip("HelmetLeather");
            Equip("NathansQuiver");
            var arrows = Bags.Quiver.EquippedInventory().AddItem("ArrowWood", 40);
            var pkg = new ZPackage();
            player.Save(pkg);
            // State is changed after saving so that the load has to restore it rather than leave
            // it as it was.
            player.UnequipItem(helmet);
            Bags.Quiver.EquippedInventory().RemoveItem(arrows);

            // The package goes through its base64 form, as a stored save would.
            player.Load(new ZPackage(pkg.GetBase64()));
            GameHost.Frames(1);
            Assert.Equal("HelmetLeather", Gear.GetItemAt(0, 0).m_dropPrefab.name);
            Assert.Same(Gear.GetItemAt(0, 0), player.m_helmetItem);
            // The quiver is at (0, 3) and its bag inventory, read from the item, holds the 40
            // saved arrows.
            Assert.Equal(40, Bags.Quiver.GetInventory(Gear.GetItemAt(0, 3)).GetItemAt(0, 0).m_stack);
        }

        [Fact]
        public void CorruptSavedSlotsLoadEmpty()
        {
            Equip("HelmetLeather");
            // Builds a package by hand holding the mod's key with data the loader cannot use;
            // loading it must leave the slots empty instead of keeping the helmet or throwing.
            var pkg = new ZPackage();
            pkg.Write(1);
            pkg.Write("sylelix.equip.inv");
            pkg.Write("AAAA");
            pkg.Write(0);
            player.Load(new ZPackage(pkg.GetBase64()));
            Assert.Empty(Gear.GetAllItems());
        }

        [Fact]
        public void QuiverTakesThreeStacksOfArrowsAndFoodBagThreeOfFoodKeptInTheBagItem()
        {
            var quiverItem = Equip("NathansQuiver");
            Equip("NathansFoodbag");
            var quiver = Bags.Quiver.EquippedInventory();
            var food = Bags.Foodbag.EquippedInventory();
            var arrows = World.Give("ArrowFlint", 10);
            // Each bag refuses what does not belong to it: the quiver takes no food or bolts, the
            // food bag no arrows or mead.
            Assert.False(quiver.CanAddItem(World.Give("CookedMeat", 5)));
            Assert.False(quiver.CanAddItem(World.Give("BoltBone")));
            Assert.False(food.CanAddItem(arrows));
            Assert.False(food.CanAddItem(World.Give("MeadHealthMinor")));
            // After 300 wood arrows the quiver has no room even for flint arrows.
            Assert.NotNull(quiver.AddItem("ArrowWood", 300));
            Assert.False(quiver.CanAddItem(arrows));
            // After 60 cooked meat the food bag refuses another food.
            Assert.NotNull(food.AddItem("CookedMeat", 60));
            Assert.False(food.CanAddItem(World.Give("Raspberry")));
            // A clone of the bag item still shows the 300 arrows, so the contents live in the item
            // data and are copied with it.
            Assert.Equal(300, Bags.Quiver.GetInventory(quiverItem.Clone()).GetAllItems().Sum(i => i.m_stack));
        }

        [Fact]
        public void ShiftClickMovesItemsIntoSlotsAndBagsAndOutOfBags()
        {
            Equip("NathansQuiver");
            var helmet = World.Give("HelmetLeather");
            var arrows = World.Give("ArrowWood", 20);
            var gui = World.OpenInventory();
            // With left shift held, a grid click moves the item instead of picking it up.
            Input.SetKey(KeyCode.LeftShift, true);
            gui.m_playerGrid.OnLeftClick(helmet.m_gridPos);
            gui.m_playerGrid.OnLeftClick(arrows.m_gridPos);
            Assert.Same(helmet, Gear.GetItemAt(0, 0));
            Assert.Same(arrows, Bags.Quiver.EquippedInventory().GetItemAt(0, 0));

            // A shift-click in the quiver panel sends the arrows back, leaving them as the only
            // item in the player's grid.
            Panels.QuiverPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            Assert.Equal(new[] { arrows }, Inv.m_inventory);
        }

        [Fact]
        public void ShiftClickOrDragOutOfASlotMovesTheItemBackToTheInventory()
        {
            var helmet = Equip("HelmetLeather");
            World.OpenInventory();
            Input.SetKey(KeyCode.LeftShift, true);
            Panels.EquipmentPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            Assert.Equal(new[] { helmet }, Inv.m_inventory);
            Assert.Null(player.m_helmetItem);
            // Without shift the click picks the helmet up, and dropping it on the empty player
            // cell (5, 2) unequips it.
            Input.SetKey(KeyCode.LeftShift, false);
            player.EquipItem(helmet);
            Panels.EquipmentPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            InventoryGui.instance.m_playerGrid.OnLeftClick(new Vector2i(5, 2));
            Assert.Equal(new[] { helmet }, Inv.m_inventory);
            Assert.Null(player.m_helmetItem);
        }

        [Fact]
        public void DroppingTheWrongKindOntoASlotOrBagCellDoesNothing()
        {
            Equip("NathansFoodbag");
            var helmet = World.Give("HelmetLeather");
            var arrows = World.Give("ArrowWood", 20);
            var gui = World.OpenInventory();
            // Arrows picked up and dropped on a food bag cell are refused, and the next click on
            // their own cell puts them back.
            gui.m_playerGrid.OnLeftClick(arrows.m_gridPos);
            Panels.FoodbagPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            Assert.Empty(Bags.Foodbag.EquippedInventory().GetAllItems());
            gui.m_playerGrid.OnLeftClick(arrows.m_gridPos);

            gui.m_playerGrid.OnLeftClick(helmet.m_gridPos);
            // The wrong cell leaves the helmet on the cursor; its own cell (0, 0) then takes it.
            Panels.EquipmentPanel.Grid.OnLeftClick(new Vector2i(1, 0));
            Assert.Same(helmet, gui.m_dragItem);
            Panels.EquipmentPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            Assert.Same(helmet, Gear.GetItemAt(0, 0));
            Assert.Equal(new[] { arrows }, Inv.m_inventory);
        }

        [Fact]
        public void AmmoAndFoodAreTakenFromTheWornBagsAndCountAsCarried()
        {
            Equip("NathansQuiver");
            Equip("NathansFoodbag");
            var helmet = Equip("HelmetLeather");
            World.Give("ArrowFlint", 10);
            var bolts = World.Give("BoltBone", 5);
            var arrows = Bags.Quiver.EquippedInventory().AddItem("ArrowWood", 30);
            var meat = Bags.Foodbag.EquippedInventory().AddItem("CookedMeat", 5);
            // Ammo comes from the worn quiver first, so wood arrows win over the flint arrows in
            // the grid, while bolts, which the quiver refuses, still come from the grid.
            Assert.Same(arrows, Inv.GetAmmoItem("$ammo_arrows"));
            Assert.Same(bolts, Inv.GetAmmoItem("$ammo_bolts"));
            // Removing through the player's inventory takes from the bag stack: 30 becomes 29.
            Assert.True(Inv.RemoveItem(arrows, 1));
            Assert.Equal(29, arrows.m_stack);
            // Eating from the food bag takes one meat, 5 becomes 4, and adds the food.
            player.UseItem(Inv, meat, false);
            Assert.Equal(4, meat.m_stack);
            Assert.Equal("Cooked meat", player.m_foods.Single().m_name);
            // The player's inventory reports items held in the bags and in Gear as its own.
            Assert.True(Inv.ContainsItem(arrows) && Inv.ContainsItem(meat) && Inv.ContainsItem(helmet));
        }

        [Fact]
        public void OnDeathSlotItemsGoIntoTheTombstoneAndLaterBackIntoTheirSlots()
        {
            var helmet = Equip("HelmetLeather");
            var quiver = Equip("NathansQuiver");
            var tomb = Die();
            // Ordering by grid x makes the check independent of the order the tombstone received
            // them.
            Assert.Equal(new[] { helmet, quiver }, tomb.GetAllItems().OrderBy(i => i.m_gridPos.x));
            Assert.Empty(Gear.GetAllItems());
            Assert.False(helmet.m_equipped || quiver.m_equipped);

            // ToList copies the items first because each move removes one from the tombstone's
            // list.
            foreach (var item in tomb.GetAllItems().ToList()) Inv.MoveItemToThis(tomb, item);
            GameHost.Frames(1);
            // Items taken back from the tombstone return to their kind's cell and are worn again
            // after one frame.
            Assert.Same(helmet, Gear.GetItemAt(0, 0));
            Assert.Same(quiver, Gear.GetItemAt(0, 3));
            Assert.Same(helmet, player.m_helmetItem);
        }

        [Fact]
        public void WorldsKeepingInventoryOrEquipmentKeepSlotItemsOnDeath()
        {
            var helmet = Equip("HelmetLeather");
            // Each global key is set alone, and the finally block removes it even when an assert
            // fails so it cannot leak into later tests in the shared world.
            foreach (var key in new[] { (GlobalKeys)23, (GlobalKeys)19 })
            {
                ZoneSystem.instance.SetGlobalKey(key);
                try
                {
                    Assert.Empty(Die().GetAllItems());
                }
                finally
                {
                    ZoneSystem.instance.RemoveGlobalKey(key);
                }
                // With the key set, the helmet stays in its cell and nothing goes to the
                // tombstone.
                Assert.Same(helmet, Gear.GetItemAt(0, 0));
            }
        }
    }
}

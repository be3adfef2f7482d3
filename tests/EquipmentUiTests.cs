/*
 * xUnit tests of the mod's input and interface: eat and arrow hotkeys, the slot and bag panels
 * beside the inventory, the arrow rows and key labels on the HUD, and gamepad focus moves between
 * panels. Input is set through Input or Gamepad and only takes effect once GameHost runs frames,
 * so most steps press, advance frames and then assert. Wear equips a bag and fills it from the
 * player's inventory, and Focused finds the one UI group holding focus among the vanilla groups
 * and the mod's panels. Dispose resets the active group and the world after every test so the
 * shared "Game" collection starts clean.
 */
using System;
using System.Linq;
using FenreNix.EquipmentSlots;
using FenreNix.EquipmentSlots.Equipment;
using FenreNix.EquipmentSlots.Slots;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Xunit;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class EquipmentUiTests : IDisposable
    {
        readonly Player player = World.Fresh();
        readonly InventoryGui gui = InventoryGui.instance;

        public void Dispose()
        {
            // xUnit calls this after each test; focus goes back to group 1 and the world is reset
            // for the next test.
            gui.SetActiveGroup(1, false);
            World.Fresh();
        }

        /// <summary>
        /// Equips the bag, then moves 10 of each prefab into its inventory in order, so the first
        /// lands in cell (0, 0); any name other than NathansQuiver means the food bag.
        /// </summary>
        Inventory Wear(string bag, params string[] prefabs)
        {
            player.UseItem(player.GetInventory(), World.Give(bag), true);
            var inv = (bag == "NathansQuiver" ? Bags.Quiver : Bags.Foodbag).EquippedInventory();
            foreach (var prefab in prefabs) inv.MoveItemToThis(player.GetInventory(), World.Give(prefab, 10));
            return inv;
        }

        /// <summary>
        /// One frame pressed and one released, so the button gives both a press and a release to
        /// the frame loop.
        /// </summary>
        void Tab(ButtonControl button)
        {
            button.SetPressed(true);
            GameHost.Frames(1);
            button.SetPressed(false);
            GameHost.Frames(1);
        }

        /// <summary>
        /// Single throws unless exactly one group is active, so focus checks also prove no second
        /// group kept focus; null groups are skipped.
        /// </summary>
        UIGroupHandler Focused => gui.m_uiGroups.Concat(Panels.All.Select(p => p.Group)).Single(g => g?.IsActive == true);

        [Fact]
        public void EatKeyEatsOneFoodFromItsFoodBagSlot()
        {
            var bag = Wear("NathansFoodbag", "CookedMeat");
            // Holding Z for three frames eats only once: the stack goes from 10 to 9.
            Input.SetKey(KeyCode.Z, true);
            GameHost.Frames(3);
            Input.SetKey(KeyCode.Z, false);
            GameHost.Frames(1);
            Assert.Equal(9, bag.GetItemAt(0, 0).m_stack);
            Assert.Equal("Cooked meat", Assert.Single(player.m_foods).m_name);
            // V with its food cell empty, Z while the player takes no input and Z after the bag is
            // unequipped must all eat nothing.
            GameHost.Press(KeyCode.V);
            player.m_takeInput = false;
            GameHost.Press(KeyCode.Z);
            player.m_takeInput = true;
            player.UnequipItem(Bags.Foodbag.FindEquipped());
            GameHost.Press(KeyCode.Z);
            Assert.Single(player.m_foods);
            Assert.Equal(9, bag.GetItemAt(0, 0).m_stack);
        }

        [Fact]
        public void ArrowKeyEquipsTheArrowsOfItsQuiverSlot()
        {
            var quiver = Wear("NathansQuiver", "ArrowWood", "ArrowFlint");
            // Alt+1 equips the arrows in quiver cell (0, 0) and reports their name and count.
            GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha1);
            Assert.Same(quiver.GetItemAt(0, 0), player.GetAmmoItem());
            Assert.Equal("Arrows: Wood arrow (10)", World.LastMessage);
            GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha2);
            Assert.Equal("Arrows: Flint arrow (10)", World.LastMessage);
            // The message count taken here must not grow: Alt+3 on an empty cell, Alt+1 without
            // input and Alt+1 with no quiver show nothing.
            var shown = MessageHud.instance.m_shown.Count;
            GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha3);
            player.m_takeInput = false;
            GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha1);
            player.m_takeInput = true;
            // Flint arrows from Alt+2 stay equipped because the later presses changed nothing.
            Assert.Same(quiver.GetItemAt(1, 0), player.GetAmmoItem());
            player.UnequipItem(Bags.Quiver.FindEquipped());
            GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha1);
            Assert.Equal(shown, MessageHud.instance.m_shown.Count);
        }

        [Fact]
        public void HotbarIsBlockedOnlyWhileAnArrowKeyIsHeld()
        {
            var food = World.Give("CookedMeat", 3);
            // Holding Alt+1 must not use hotbar slot 1, so the meat there is not eaten.
            Input.SetKey(KeyCode.LeftAlt, true);
            Input.SetKey(KeyCode.Alpha1, true);
            GameHost.Frames(2);
            Input.SetKey(KeyCode.LeftAlt, false);
            Input.SetKey(KeyCode.Alpha1, false);
            GameHost.Frames(1);
            Assert.Empty(player.m_foods);
            // Once released, a plain 1 uses the hotbar again: one meat eaten, 3 becomes 2.
            GameHost.Press(KeyCode.Alpha1);
            Assert.Single(player.m_foods);
            Assert.Equal(2, food.m_stack);
        }

        [Fact]
        public void EquipmentPanelSitsRightOfTheInventoryWithTitlesOnEmptySlots()
        {
            player.UseItem(player.GetInventory(), World.Give("HelmetLeather"), true);
            World.OpenInventory();
            var grid = Panels.EquipmentPanel.Grid;
            var panel = (RectTransform)grid.transform.parent;
            Assert.Equal("BribezoSlotPanel", panel.name);
            // The panel shares a parent with the container panel's parent.
            Assert.Same(gui.m_container.parent, panel.parent);
            var p = new Vector3[4];
            var e = new Vector3[4];
            gui.m_player.GetWorldCorners(p);
            panel.GetWorldCorners(e);
            // Corner 1 is the panel's top left and corner 2 the player grid's top right, so the
            // panel starts PanelOffsetX to the right and at the same height.
            Assert.Equal(p[2].x + EquipmentSlotsPlugin.PanelOffsetX.Value, e[1].x, 3);
            Assert.Equal(p[2].y, e[1].y, 3);
            // Picks the title text among the cell's texts by matching that cell's title.
            TMP_Text Label(int i) => grid.m_elements[i].GetComponentsInChildren<TMP_Text>(true).Single(t => t.text == EquipmentStorage.Titles[i]);
            // The worn helmet hides its cell's title; the seven empty cells show theirs.
            Assert.False(Label(0).enabled);
            Assert.All(Enumerable.Range(1, 7), i => Assert.True(Label(i).enabled));
            // Bag panels appear only while their bag is worn, and the quiver cell's title hides
            // once the quiver fills it.
            Assert.False(Panels.QuiverPanel.IsShown || Panels.FoodbagPanel.IsShown);
            Wear("NathansQuiver");
            Wear("NathansFoodbag");
            GameHost.Frames(1);
            Assert.True(Panels.QuiverPanel.IsShown && Panels.FoodbagPanel.IsShown);
            Assert.False(Label(6).enabled);
            player.UnequipItem(Bags.Quiver.FindEquipped());
            GameHost.Frames(1);
            Assert.False(Panels.QuiverPanel.IsShown);
            Assert.True(Panels.FoodbagPanel.IsShown);
            // Hiding the inventory hides the slot panel and the bag panels with it.
            gui.Hide();
            GameHost.Frames(1);
            Assert.False(Panels.EquipmentPanel.IsShown || Panels.FoodbagPanel.IsShown);
        }

        [Fact]
        public void ClicksInThePanelsReachTheGameAndThePatches()
        {
            var quiver = Wear("NathansQuiver", "ArrowWood");
            var food = Wear("NathansFoodbag", "CookedMeat");
            World.OpenInventory();
            // A right click in the quiver panel equips those arrows as ammo.
            Panels.QuiverPanel.Grid.OnRightClick(new Vector2i(0, 0));
            Assert.Same(quiver.GetItemAt(0, 0), player.GetAmmoItem());
            var meat = food.GetItemAt(0, 0);
            // A left click picks the meat up, and a click on the empty player cell (5, 2) drops it
            // there, emptying the bag cell.
            Panels.FoodbagPanel.Grid.OnLeftClick(new Vector2i(0, 0));
            Assert.Same(meat, gui.m_dragItem);
            gui.m_playerGrid.OnLeftClick(new Vector2i(5, 2));
            Assert.Same(meat, player.GetInventory().GetItemAt(5, 2));
            Assert.Null(food.GetItemAt(0, 0));
            // Picked up again and released over bag cell (2, 0), the meat lands in that cell.
            gui.m_playerGrid.OnLeftClick(new Vector2i(5, 2));
            Panels.FoodbagPanel.Grid.OnRelease(new Vector2i(2, 0));
            Assert.Same(meat, food.GetItemAt(2, 0));
        }

        [Fact]
        public void HudShowsArrowRowsAndEatKeysAndCopiesThemAgainAfterARebuild()
        {
            var hud = Hud.instance;
            var quiver = Wear("NathansQuiver", "ArrowWood", "ArrowFlint");
            Wear("NathansFoodbag");
            // Equips the flint arrows in cell (1, 0), which the row check below expects at full
            // alpha.
            player.UseItem(quiver, quiver.GetItemAt(1, 0), true);
            GameHost.Frames(1);
            var gp = new Vector3[4];
            var row = new Vector3[4];
            hud.m_gpIcon.rectTransform.GetWorldCorners(gp);
            for (var i = 0; i < 3; i++)
            {
                // Each of the three arrow rows must be active and start at least 12 units right of
                // the gamepad icon's right edge.
                var r = (RectTransform)hud.m_foodRoot.Find("BribezoArrowRow" + i);
                Assert.True(r.gameObject.activeSelf);
                r.GetWorldCorners(row);
                Assert.True(row[0].x >= gp[2].x + 12f);
                var icon = r.GetComponentsInChildren<Image>(true).First(img => img.transform != r);
                // Only the two filled quiver cells show an icon; the equipped arrow is drawn at
                // alpha 1 and the other at 0.6.
                Assert.Equal(i < 2, icon.gameObject.activeSelf);
                if (i < 2)
                {
                    Assert.Same(quiver.GetItemAt(i, 0).GetIcon(), icon.sprite);
                    Assert.Equal(i == 1 ? 1f : 0.6f, icon.color.a);
                    Assert.Equal("Alt+" + (i + 1), r.GetComponentInChildren<TMP_Text>(true).text);
                }
            }
            // Reads the key label beside each food timer; ?. gives null when the label is missing,
            // so the assert fails instead of throwing.
            string Key(int i) => hud.m_foodTime[i].transform.parent.Find("Bribezotime")?.GetComponent<TMP_Text>().text;
            Assert.Equal(new[] { "Z", "V", "B" }, Enumerable.Range(0, 3).Select(Key));
            // After the HUD rebuilds its food area, two frames bring back the arrow rows and key
            // labels.
            hud.RebuildFood();
            GameHost.Frames(2);
            Assert.NotNull(hud.m_foodRoot.Find("BribezoArrowRow2"));
            Assert.Equal("Z", Key(0));
        }

        [Fact]
        public void ControllerTabsMoveFocusLeftToRight()
        {
            // A new gamepad gives the shoulder buttons that Tab presses.
            Gamepad.current = new Gamepad();
            Wear("NathansQuiver");
            Wear("NathansFoodbag");
            // Opening with a chest brings up the container groups as well.
            gui.Show(GameObject.Find("piece_chest_wood").GetComponent<Container>());
            gui.SetActiveGroup(1, false);
            GameHost.Frames(1);
            gui.SetActiveGroup(Panels.QuiverPanel.Group, false);
            Assert.Same(Panels.QuiverPanel.Group, Focused);
            var g = gui.m_uiGroups;
            // Right shoulder from the quiver panel visits the groups left to right, with the mod's
            // panels placed between the vanilla ones.
            foreach (var next in new[] { Panels.FoodbagPanel.Group, g[0], g[1], Panels.EquipmentPanel.Group, g[2], g[3] })
            {
                Tab(Gamepad.current.rightShoulder);
                Assert.Same(next, Focused);
            }
        }

        [Fact]
        public void PanelsGiveUpFocusToVanillaGroupsAndWhenHidden()
        {
            Gamepad.current = new Gamepad();
            Wear("NathansQuiver");
            gui.Show();
            gui.SetActiveGroup(1, false);
            GameHost.Frames(1);
            Tab(Gamepad.current.rightShoulder);
            Assert.Same(Panels.EquipmentPanel.Group, Focused);
            // Choosing a vanilla group takes focus from the equipment panel.
            gui.SetActiveGroup(2, false);
            Assert.Same(gui.m_uiGroups[2], Focused);
            gui.SetActiveGroup(1, false);
            // Left shoulder from group 1 reaches the quiver panel.
            Tab(Gamepad.current.leftShoulder);
            Assert.Same(Panels.QuiverPanel.Group, Focused);
            // Unequipping the quiver while its panel has focus hides the panel and moves focus to
            // the inventory group within two frames.
            player.UnequipItem(Bags.Quiver.FindEquipped());
            GameHost.Frames(2);
            Assert.Same(gui.m_inventoryGroup, Focused);
        }
    }
}

/*
 * Drives the quick-stack plugin through the running game: the Ctrl+G stack hotkey, the Alt+click
 * lock shortcut, the padlock overlay and the Enabled switch. Each test begins from World.Fresh and
 * uses the scene's wood chest, and may spawn more chests along the x axis at known distances from
 * the player, who is kept at the origin. All tests share one world, so each test empties the
 * chests it filled and restores any config value or player state it changed, in a finally block
 * where an assertion could throw first.
 */
using System.Linq;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class QuickStackTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so these initializers run per test and
        /// every test starts with a reset player.
        /// </summary>
        readonly Player player = World.Fresh();
        readonly Container chest = GameObject.Find("piece_chest_wood").GetComponent<Container>();
        InventoryGui Gui => InventoryGui.instance;

        /// <summary>
        /// Spawns a bare chest on the x axis; with the player at the origin and the default radius
        /// of 10, x = -5 is in reach and x = 20 is not.
        /// </summary>
        static Container NewChest(float x)
        {
            var go = new GameObject("chest", typeof(Piece), typeof(Container));
            go.transform.position = new Vector3(x, 0f, 0f);
            return go.GetComponent<Container>();
        }

        /// <summary>
        /// Empties every chest but destroys only the ones NewChest spawned, named "chest", so the
        /// scene chest survives; the frame lets Unity carry out the deferred Destroy.
        /// </summary>
        static void Remove(params Container[] chests)
        {
            foreach (var c in chests) c.GetInventory().m_inventory.Clear();
            foreach (var c in chests.Where(c => c.name == "chest")) Object.Destroy(c.gameObject);
            GameHost.Frames(1);
        }

        /// <summary>
        /// Alt and the left mouse button are held while the grid handles the click, so the plugin
        /// sees the LockShortcut combination; both are released before the frame runs so they can't
        /// leak into later input.
        /// </summary>
        void LockClick(InventoryGrid grid, Vector2i pos)
        {
            Input.SetKey(KeyCode.LeftAlt, true);
            Input.SetKey(KeyCode.Mouse0, true);
            grid.OnLeftClick(pos);
            Input.SetKey(KeyCode.LeftAlt, false);
            Input.SetKey(KeyCode.Mouse0, false);
            GameHost.Frames(1);
        }

        /// <summary>
        /// Sums stack sizes rather than counting entries, so several stacks of one prefab add up;
        /// with no inventory given it counts the player's.
        /// </summary>
        int Count(string prefab, Inventory inv = null) =>
            (inv ?? player.GetInventory()).GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

        [Fact]
        public void LoadBindsConfigAndRegistersBothHotkeys()
        {
            Assert.True(QuickStackPlugin.Enabled.Value);
            Assert.Equal("G + LeftControl", QuickStackPlugin.StackKey.Value.ToString());
            Assert.Equal("Mouse0 + LeftAlt", QuickStackPlugin.LockShortcut.Value.ToString());
            Assert.Equal(10f, QuickStackPlugin.Radius.Value);
            // Radius is clamped to 1..50: 100 reads back as 50 and 0 reads back as 1. The finally
            // restores 10 so later tests keep the same reach.
            try
            {
                QuickStackPlugin.Radius.Value = 100f;
                Assert.Equal(50f, QuickStackPlugin.Radius.Value);
                QuickStackPlugin.Radius.Value = 0f;
                Assert.Equal(1f, QuickStackPlugin.Radius.Value);
            }
            finally { QuickStackPlugin.Radius.Value = 10f; }
            Assert.True(QuickStackPlugin.StackBinding.Registered && QuickStackPlugin.LockBinding.Registered);
            // Single throws unless exactly one registry section carries this GUID, and that
            // section must hold just the two hotkeys.
            var section = Registry.Snapshot().Single(s => s.Guid == QuickStackPlugin.PluginGuid);
            Assert.Equal(2, section.Bindings.Count);
            Assert.True(Harmony.HasAnyPatches(QuickStackPlugin.PluginGuid));
        }

        [Fact]
        public void StackKeyMovesItemsIntoChestsInRangeHoldingThatKind()
        {
            // The scene chest holds Stone and near holds Wood, so both kinds should move. Far
            // holds Resin but is out of range, so Resin stays with the player, and DeerHide
            // matches no chest at all.
            var near = NewChest(-5f);
            var far = NewChest(20f);
            chest.GetInventory().AddItem("Stone", 1);
            near.GetInventory().AddItem("Wood", 1);
            far.GetInventory().AddItem("Resin", 1);
            World.Give("Stone", 30);
            World.Give("Wood", 10);
            World.Give("Resin", 5);
            World.Give("DeerHide", 3);
            GameHost.Press(KeyCode.LeftControl, KeyCode.G);
            // 31 is the 1 Stone already in the chest plus the 30 given; near's 11 Wood is 1 + 10
            // in the same way.
            Assert.Equal(31, Count("Stone", chest.GetInventory()));
            Assert.Equal(11, Count("Wood", near.GetInventory()));
            Assert.Equal(1, Count("Resin", far.GetInventory()));
            Assert.Equal(0, Count("Stone") + Count("Wood"));
            Assert.Equal(5, Count("Resin"));
            Assert.Equal(3, Count("DeerHide"));
            Remove(chest, near, far);
        }

        [Fact]
        public void StackKeyDoesNothingWithoutChestsInputOrWhenDisabled()
        {
            chest.GetInventory().AddItem("Stone", 1);
            World.Give("Stone", 10);
            try
            {
                // At x = 100 no chest is in range, so the press only reports a message and moves
                // nothing.
                player.transform.position = new Vector3(100f, 0f, 0f);
                GameHost.Press(KeyCode.LeftControl, KeyCode.G);
                Assert.Equal("No chests nearby", World.LastMessage);
                player.transform.position = Vector3.zero;
                // With input blocked, and then with the plugin disabled, the press must do nothing
                // and show nothing.
                player.m_takeInput = false;
                GameHost.Press(KeyCode.LeftControl, KeyCode.G);
                player.m_takeInput = true;
                QuickStackPlugin.Enabled.Value = false;
                GameHost.Press(KeyCode.LeftControl, KeyCode.G);
                Assert.Equal(10, Count("Stone"));
                // Exactly one message means the two later presses showed nothing, and 10 Stone
                // left means nothing moved.
                Assert.Single(MessageHud.instance.m_shown);
            }
            finally
            {
                player.transform.position = Vector3.zero;
                QuickStackPlugin.Enabled.Value = true;
                Remove(chest);
            }
        }

        [Fact]
        public void LockShortcutClickTogglesLockAndPadlock()
        {
            var stone = World.Give("Stone", 10);
            World.OpenInventory();
            // The lock click must not pick the item up: the drag slot stays empty.
            LockClick(Gui.m_playerGrid, stone.m_gridPos);
            Assert.Equal("Stone locked", World.LastMessage);
            Assert.Null(Gui.m_dragItem);
            Assert.True(ItemLock.IsLocked(stone));
            // The padlock is a child named QuickStackLock on the slot element; the test expects
            // the stone in slot (0,0) because the inventory was emptied before Give.
            var padlock = Gui.m_playerGrid.GetElement(0, 0).transform.Find("QuickStackLock");
            Assert.True(padlock.gameObject.activeSelf);
            var sprite = padlock.GetComponent<Image>().sprite;
            Assert.Same(LockIcon.Sprite, sprite);
            Assert.Equal(32, sprite.texture.width);
            // A second identical click unlocks the stack and hides the padlock again.
            LockClick(Gui.m_playerGrid, stone.m_gridPos);
            Assert.Equal("Stone unlocked", World.LastMessage);
            Assert.False(ItemLock.IsLocked(stone));
            Assert.False(padlock.gameObject.activeSelf);
        }

        [Fact]
        public void LockedStackStaysWhileUnlockedStackOfTheSameKindMoves()
        {
            var locked = World.Give("Stone", 50);
            World.Give("Stone", 5);
            chest.GetInventory().AddItem("Stone", 1);
            // Only the 50-stack is locked, and the second Give must form its own stack. Its 5
            // Stone still move, so the chest ends with 1 + 5 = 6 and only the locked stack stays
            // with the player.
            ItemLock.Toggle(locked);
            GameHost.Press(KeyCode.LeftControl, KeyCode.G);
            Assert.Equal(6, Count("Stone", chest.GetInventory()));
            Assert.Equal(new[] { locked }, player.GetInventory().GetAllItems());
            Assert.Equal(50, locked.m_stack);
            Remove(chest);
        }

        [Fact]
        public void EnabledOffHidesThePadlocksAndLetsStackAllMoveALockedItem()
        {
            var stone = World.Give("Stone", 40);
            ItemLock.Toggle(stone);
            chest.GetInventory().AddItem("Stone", 1);
            World.OpenInventory();
            var padlock = Gui.m_playerGrid.GetElement(0, 0).transform.Find("QuickStackLock");
            Assert.True(padlock.gameObject.activeSelf);
            try
            {
                // With Enabled off the padlock hides after one frame and the game's own StackAll
                // ignores the lock, so the chest reaches 1 + 40 = 41. The lock flag itself is
                // kept.
                QuickStackPlugin.Enabled.Value = false;
                GameHost.Frames(1);
                Assert.False(padlock.gameObject.activeSelf);
                chest.StackAll();
                Assert.Equal(41, Count("Stone", chest.GetInventory()));
                Assert.True(ItemLock.IsLocked(stone));
            }
            finally
            {
                QuickStackPlugin.Enabled.Value = true;
                Remove(chest);
            }
        }

        [Fact]
        public void LocksLiveOnlyInThePlayersGrid()
        {
            var inChest = chest.GetInventory().AddItem("Wood", 3);
            var stone = World.Give("Stone", 10);
            ItemLock.Toggle(stone);
            Gui.Show(chest);
            GameHost.Frames(1);
            // In the chest grid the lock shortcut falls through to the game's normal click, which
            // picks the item up for dragging, with no lock and no message.
            LockClick(Gui.m_containerGrid, inChest.m_gridPos);
            Assert.Same(inChest, Gui.m_dragItem);
            Assert.False(ItemLock.IsLocked(inChest));
            Assert.Empty(MessageHud.instance.m_shown);
            Gui.Hide();
            Gui.Show(chest);
            // A shift-click moves the locked stone into the chest, and the test expects the lock
            // to be gone once the item leaves the player's inventory.
            Input.SetKey(KeyCode.LeftShift, true);
            Gui.m_playerGrid.OnLeftClick(stone.m_gridPos);
            Input.SetKey(KeyCode.LeftShift, false);
            Assert.Contains(stone, chest.GetInventory().GetAllItems());
            Assert.False(ItemLock.IsLocked(stone));
            Remove(chest);
        }
    }
}

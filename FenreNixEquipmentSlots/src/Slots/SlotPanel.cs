/*
 * Builds inventory panels for the custom slot inventories by cloning the game's container panel,
 * stripping it down to its grid and name text, and feeding the grid an inventory each frame. A
 * panel is created on the first frame its inventory is available while the inventory screen is
 * open. From then on it is shown or hidden, placed against the player or container panel,
 * refreshed and given per-slot placeholder labels. Panels holds the three instances: equipment,
 * quiver and food bag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// One of the custom inventory panels (equipment slots, quiver, food bag): an InventoryGrid built
    /// from a duplicate of the container panel so it looks and behaves like the vanilla grids.
    /// </summary>
    sealed class SlotPanel
    {
        /// <summary>
        /// Inner margin on each side of the grid; also the height of the slot labels.
        /// </summary>
        const float Padding = 24f;
        const float Gap = 8f;

        readonly Func<Inventory> _inventory;
        readonly int _columns;
        readonly int _rows;
        readonly string _title;
        readonly string[] _slotLabels; // null while the panel has no headers at all
        readonly PanelPlacement _placement;
        /// <summary>
        /// Optional hook run each frame before the grid refresh, given the shown inventory.
        /// </summary>
        readonly Action<Inventory> _syncMarkers;

        RectTransform _panel;
        InventoryGrid _grid;
        TMP_Text _titleText;
        /// <summary>
        /// The cloned name text; copies of it become slot labels even when the title itself is
        /// hidden.
        /// </summary>
        GameObject _labelTemplate;
        List<TMP_Text> _labels; // one per slot, only on slots with a label

        public SlotPanel(Func<Inventory> inventory, int columns, int rows,
            PanelPlacement placement, string title = null, string[] slotLabels = null,
            Action<Inventory> syncMarkers = null)
        {
            _inventory = inventory;
            _columns = columns;
            _rows = rows;
            _placement = placement;
            _title = title;
            _slotLabels = slotLabels;
            _syncMarkers = syncMarkers;
        }

        public InventoryGrid Grid => _grid;
        /// <summary>
        /// Null before the panel is created; GamepadGroups reaches it through null-conditional
        /// calls.
        /// </summary>
        public UIGroupHandler Group => _grid != null ? _grid.m_uiGroup : null;
        /// <summary>
        /// Uses activeSelf, so the panel counts as shown whenever its own object is on, whatever
        /// its parents are.
        /// </summary>
        public bool IsShown => _panel != null && _panel.gameObject.activeSelf;

        public void Update(InventoryGui gui)
        {
            // While the inventory screen is closed, the provider is not called and the panel
            // hides.
            var inventory = InventoryGui.IsVisible() ? _inventory() : null;
            var show = inventory != null;

            // The clone is made on the first frame there is something to show.
            if (_panel == null)
            {
                if (!show) return;
                Create(gui);
            }

            if (_panel.gameObject.activeSelf != show)
                _panel.gameObject.SetActive(show);
            if (!show) return;

            // Placement is redone every frame because the anchoring target switches between the
            // container and player panels.
            Place(gui);
            _syncMarkers?.Invoke(inventory);
            if (_titleText != null)
                _titleText.text = _title;
            _grid.UpdateInventory(inventory, Player.m_localPlayer, gui.m_dragItem);
            // Runs after UpdateInventory, because its cell-count check needs the grid's cells to
            // exist.
            UpdateElements(inventory);
        }

        void Create(InventoryGui gui)
        {
            var container = gui.m_container; // the container panel, pieces cloned here
            // Cloned under the same parent so the copy shares the container's canvas and scaling.
            var copy = UnityEngine.Object.Instantiate(container.gameObject, container.parent);
            copy.name = "BribezoSlotPanel";
            _panel = (RectTransform)copy.transform;
            // The true argument includes inactive children, since the container panel may be
            // hidden at the time of cloning.
            _grid = copy.GetComponentInChildren<InventoryGrid>(true);
            _labels = null;

            // Removes the container's cells copied along with the panel, leaving the grid root
            // empty.
            foreach (Transform child in _grid.m_gridRoot)
                UnityEngine.Object.Destroy(child.gameObject);

            // title bar: duplicate of the container name text, removing its sibling content (buttons, weight)
            var containerGrid = gui.m_containerGrid.transform;
            // Each call finds the clone's copy through sibling indices taken from the original.
            // Destroy is deferred to the end of the frame, so those indices stay valid for the
            // later calls here.
            RemoveClonedPart(container, containerGrid, gui.m_takeAllButton.transform);
            RemoveClonedPart(container, containerGrid, gui.m_stackAllButton.transform);
            RemoveClonedPart(container, containerGrid, gui.m_containerWeight.transform);
            // The name text is kept and serves as both the title and the template for slot labels.
            var nameClone = CloneOf(container, gui.m_containerName.transform);
            _labelTemplate = nameClone.gameObject;
            if (_title != null)
            {
                _titleText = nameClone.GetComponent<TMP_Text>();
            }
            else
            {
                // Hidden but kept as the template; CreateLabels switches each copy on.
                _labelTemplate.SetActive(false);
            }

            // With a distinct group, the panel starts unfocused; without one, it is left alone and
            // a warning is logged.
            if (Group == null || Group == gui.m_containerGrid.m_uiGroup)
                EquipmentSlotsPlugin.Log.LogWarning("Slot panel has no own controller group; gamepad navigation will not work for it.");
            else
                Group.SetActive(false);

            // Wiring the clone's grid to the GUI's own handlers gives clicks, right clicks, drags
            // and hover the vanilla behaviour.
            _grid.m_onSelected += gui.OnSelectedItem;
            _grid.m_onReleased += gui.OnReleasedItem;
            _grid.m_onRightClick += gui.OnRightClickItem;
            _grid.m_onEnter += gui.OnEnterElement;
            _grid.CanDropDragOntoItem += gui.CanDropDragOntoItem;

            // For example, 5 columns, 2 rows and an element space of 70 give a size of 5*70+48 =
            // 398 by 2*70+48 = 188.
            var space = _grid.m_elementSpace;
            _panel.anchorMin = _panel.anchorMax = new Vector2(0.5f, 0.5f);
            // The pivot is the top corner that Place puts on the target corner: top-right for the
            // right-hand placement, top-left otherwise.
            _panel.pivot = _placement == PanelPlacement.BelowInventoryRight ? new Vector2(1f, 1f) : new Vector2(0f, 1f);
            _panel.sizeDelta = new Vector2(_columns * space + 2 * Padding, _rows * space + 2 * Padding);
            EquipmentSlotsPlugin.Log.LogInfo("Slot panel created. Hierarchy:\n" + Dump(_panel, 0));
        }

        // Hides and destroys the panel's copy of the topmost ancestor of original that does not hold the grid
        void RemoveClonedPart(Transform source, Transform grid, Transform original)
        {
            // Climbs while the parent is neither the container root nor an ancestor of the grid,
            // so top ends as the largest branch that holds no grid; if that branch still holds the
            // grid, nothing is removed.
            var top = original;
            while (top.parent != null && top.parent != source && !grid.IsChildOf(top.parent))
                top = top.parent;
            if (grid.IsChildOf(top))
                return;

            var copy = CloneOf(source, top);
            // Hidden at once because Destroy only takes effect at the end of the frame.
            copy.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(copy.gameObject);
        }

        Transform CloneOf(Transform source, Transform original)
        {
            // Sibling indices from original up to source, pushed so they come out root-first.
            // original must lie under source, or the loop reaches null, and the clone must keep
            // the same hierarchy for the path to resolve.
            var path = new Stack<int>();
            for (var t = original; t != source; t = t.parent) path.Push(t.GetSiblingIndex());
            Transform result = _panel;
            foreach (var index in path) result = result.GetChild(index);
            return result;
        }

        void Place(InventoryGui gui)
        {
            if (_placement == PanelPlacement.RightOfInventory)
            {
                var corners = new Vector3[4];
                gui.m_player.GetWorldCorners(corners); // bottom-left, top-left, top-right, bottom-right
                // The offsets are in the player panel's units and are scaled to world units; a
                // positive Y moves the panel down.
                var scale = gui.m_player.lossyScale.y;
                _panel.position = new Vector3(corners[2].x + EquipmentSlotsPlugin.PanelOffsetX.Value * scale,
                    corners[2].y - EquipmentSlotsPlugin.PanelOffsetY.Value * scale, corners[2].z);
                return;
            }

            // below the container panel while it is active, below the player grid otherwise
            var main = gui.m_container.gameObject.activeSelf ? gui.m_container : gui.m_player;
            var mainCorners = new Vector3[4];
            main.GetWorldCorners(mainCorners);
            var mainScale = main.lossyScale.y;
            // Corner 0 is bottom-left and corner 3 bottom-right. The pivot set in Create puts the
            // panel's matching top corner there, Gap units lower: for example, 8 × scale 1.5 = 12
            // world units.
            var corner = _placement == PanelPlacement.BelowInventoryLeft ? mainCorners[0] : mainCorners[3];
            _panel.position = new Vector3(corner.x, corner.y - Gap * mainScale, corner.z);
        }

        void UpdateElements(Inventory inventory)
        {
            var elements = _grid.m_elements;
            // Waits until the grid holds exactly one cell per slot; a mismatch leaves the cells
            // untouched for that frame.
            if (elements.Count != _columns * _rows) return;

            if (_labels == null)
                CreateLabels(elements);

            for (var i = 0; i < elements.Count; i++)
            {
                var element = elements[i];

                // When labels are given, an empty label hides its cell, leaving a gap in the grid;
                // without labels, every cell shows.
                var hidden = _slotLabels != null && string.IsNullOrEmpty(_slotLabels[i]);
                if (element.gameObject.activeSelf == hidden)
                    element.gameObject.SetActive(!hidden);

                // the cells' binding hint is not used here
                var binding = element.transform.Find("binding");
                var hint = binding != null ? binding.GetComponent<TMP_Text>() : null;
                if (hint != null) hint.enabled = false;

                // A label shows only on an empty slot. Cell i is column i % columns and row i /
                // columns: for example, 4 columns and i = 6 give slot (2, 1).
                if (_labels[i] != null)
                    _labels[i].enabled = inventory.GetItemAt(i % _columns, i / _columns) == null;
            }
        }

        /// <summary>
        /// Adds one entry per cell in cell order, with null where there is no text, so indexes
        /// match the elements. _slotLabels needs at least one entry per cell.
        /// </summary>
        void CreateLabels(List<InventoryElement> elements)
        {
            _labels = new List<TMP_Text>();
            for (var i = 0; i < elements.Count; i++)
            {
                if (_slotLabels == null || string.IsNullOrEmpty(_slotLabels[i]))
                {
                    _labels.Add(null);
                    continue;
                }

                // Parented to the cell so the label moves and hides with it.
                var clone = UnityEngine.Object.Instantiate(_labelTemplate, elements[i].transform);
                clone.SetActive(true);
                var rect = (RectTransform)clone.transform;
                rect.anchorMin = new Vector2(0f, 0.5f);
                rect.anchorMax = new Vector2(1f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = Vector2.zero;
                rect.sizeDelta = new Vector2(0f, Padding); // full element width, a bit higher than the text
                var label = clone.GetComponent<TMP_Text>();
                label.text = _slotLabels[i];
                label.fontSize = 18f;
                label.alignment = TMPro.TextAlignmentOptions.Center;
                // Not a raycast target, so clicks and hovers reach the cell underneath.
                label.raycastTarget = false;
                label.color = new Color(1f, 1f, 1f, 0.55f);
                _labels.Add(label);
            }
        }

        /// <summary>
        /// Recursively writes every descendant, two spaces per level, with anchors, sizes and
        /// component types.
        /// </summary>
        static string Dump(Transform t, int depth)
        {
            var sb = new StringBuilder();
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            if (t is RectTransform rt)
                sb.Append($"  anchors={rt.anchorMin}-{rt.anchorMax} size={rt.sizeDelta}");
            sb.Append("  [").Append(string.Join(",", Array.ConvertAll(t.GetComponents<Component>(), c => c.GetType().Name))).Append("]\n");
            foreach (Transform child in t)
                sb.Append(Dump(child, depth + 1));
            return sb.ToString();
        }
    }

    internal static class Panels
    {
        /// <summary>
        /// Builds a new array on each call, in the order equipment, quiver, food bag.
        /// </summary>
        public static IEnumerable<SlotPanel> All => new[] { EquipmentPanel, QuiverPanel, FoodbagPanel };

        /// <summary>
        /// Flags only the stack that is the local player's ammo item as equipped and clears the
        /// flag on every other quiver item; a local player must exist.
        /// </summary>
        static void MarkEquippedAmmo(Inventory quiver)
        {
            var equipped = Player.m_localPlayer.GetAmmoItem();
            foreach (var item in quiver.GetAllItems())
                item.m_equipped = item == equipped;
        }

        /// <summary>
        /// Storage titles become slot labels, so cells whose title is empty are hidden.
        /// </summary>
        public static readonly SlotPanel EquipmentPanel = new SlotPanel(
            Equipment.EquipmentStorage.Get, Equipment.EquipmentStorage.Columns, Equipment.EquipmentStorage.Rows, PanelPlacement.RightOfInventory,
            slotLabels: Equipment.EquipmentStorage.Titles);

        /// <summary>
        /// One row of quiver slots below the main panel's left corner, with a title and with the
        /// equipped ammo marked each frame.
        /// </summary>
        public static readonly SlotPanel QuiverPanel = new SlotPanel(
            Bags.Quiver.EquippedInventory, Bags.Quiver.Slots, 1, PanelPlacement.BelowInventoryLeft, Bags.Quiver.Title, null, syncMarkers: MarkEquippedAmmo);

        /// <summary>
        /// One row of food bag slots below the right corner, with a title and no slot labels.
        /// </summary>
        public static readonly SlotPanel FoodbagPanel = new SlotPanel(
            Bags.Foodbag.EquippedInventory, Bags.Foodbag.Slots, 1, PanelPlacement.BelowInventoryRight, Bags.Foodbag.Title);
    }
}

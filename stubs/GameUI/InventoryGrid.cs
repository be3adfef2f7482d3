// Stand-in for the game's inventory grid, cells and UI groups, written for the mods in this repo: cells per slot, clicks, drag and drop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIGroupHandler : MonoBehaviour
{
    public bool m_active;
    public bool IsActive => m_active;
    public void SetActive(bool active) => m_active = active;
}

public class InventoryElement : MonoBehaviour
{
    public Vector2i Position { get; set; }
    public Image m_icon;
    public TMP_Text m_amount;
    public TMP_Text m_binding;
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move }

    public RectTransform m_gridRoot;
    public UIGroupHandler m_uiGroup;
    public float m_elementSpace = 70f;
    [NonSerialized] public List<InventoryElement> m_elements = new List<InventoryElement>();
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onReleased;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    public Action<InventoryGrid, InventoryElement> m_onEnter;
    public Func<ItemDrop.ItemData, bool> CanDropDragOntoItem;
    Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        int w = inventory.GetWidth(), h = inventory.GetHeight();
        if (m_elements.Count != w * h)
        {
            foreach (var e in m_elements) Destroy(e.gameObject);
            m_elements.Clear();
            var s = m_elementSpace;
            m_gridRoot.sizeDelta = new Vector2(w * s, h * s);
            bool hotbar = player != null && inventory == player.GetInventory();
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var rt = GuiBuild.Rect("element", m_gridRoot, x * s, -y * s, s - 6, s - 6, typeof(Image), typeof(InventoryElement));
                    rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
                    var e = rt.GetComponent<InventoryElement>();
                    e.Position = new Vector2i(x, y);
                    e.m_icon = GuiBuild.Rect("icon", rt, 0, 0, 52, 52, typeof(Image)).GetComponent<Image>();
                    e.m_amount = GuiBuild.Text("amount", rt, "", 0, -22, 60, 20);
                    e.m_binding = GuiBuild.Text("binding", rt, hotbar && y == 0 ? (x + 1).ToString() : "", -22, 22, 20, 20);
                    m_elements.Add(e);
                }
        }
        UpdateGui(player, dragItem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        // This stub refreshes only each cell's icon and stack count, while the game's own grid
        // also draws durability bars and equipped markers on its cells.
        foreach (var e in m_elements)
        {
            var item = m_inventory.GetItemAt(e.Position.x, e.Position.y);
            e.m_icon.enabled = item != null;
            e.m_icon.sprite = item?.GetIcon();
            e.m_amount.text = item != null && item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        var at = m_inventory.GetItemAt(pos.x, pos.y);
        if (at == item) return true;
        bool merge = at != null && at.m_shared.m_name == item.m_shared.m_name && at.m_stack < at.m_shared.m_maxStackSize;
        if (at != null && !merge)
        {
            if (amount != item.m_stack) return false;
            var old = item.m_gridPos;
            fromInventory.RemoveItem(item);
            m_inventory.RemoveItem(at);
            fromInventory.AddItem(at, at.m_stack, old.x, old.y, false);
            m_inventory.AddItem(item, amount, pos.x, pos.y, false);
        }
        else
        {
            if (merge) amount = Mathf.Min(amount, at.m_shared.m_maxStackSize - at.m_stack);
            if (amount < item.m_stack)
            {
                m_inventory.AddItem(item, amount, pos.x, pos.y, false);
                fromInventory.RemoveItem(item, amount);
            }
            else
            {
                fromInventory.RemoveItem(item);
                m_inventory.AddItem(item, amount, pos.x, pos.y, false);
            }
        }
        return true;
    }

    public InventoryElement GetElement(int x, int y) => m_elements[y * m_inventory.GetWidth() + x];

    ItemDrop.ItemData At(Vector2i pos) => m_inventory.GetItemAt(pos.x, pos.y);

    public void OnLeftClick(Vector2i pos)
    {
        var mod = Input.GetKey(KeyCode.LeftShift) ? Modifier.Move : Input.GetKey(KeyCode.LeftControl) ? Modifier.Split : Modifier.Select;
        m_onSelected?.Invoke(this, At(pos), pos, mod);
    }

    public void OnRightClick(Vector2i pos) => m_onRightClick?.Invoke(this, At(pos), pos);
    public void OnRelease(Vector2i pos) => m_onReleased?.Invoke(this, At(pos), pos);
}

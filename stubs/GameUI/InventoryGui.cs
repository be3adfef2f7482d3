// Stand-in for the game's inventory screen, written for the mods in this repo: player and container grids, dragging, UI groups.
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player, m_container;
    public TMP_Text m_containerName, m_containerWeight;
    public Button m_takeAllButton, m_stackAllButton;
    public InventoryGrid m_containerGrid, m_playerGrid;
    public Container m_currentContainer;
    public Inventory m_dragInventory;
    public ItemDrop.ItemData m_dragItem;
    public int m_dragAmount;
    public GameObject m_dragGo;
    public UIGroupHandler[] m_uiGroups;
    public UIGroupHandler m_inventoryGroup;
    public EffectList m_setActiveGroupEffects = new EffectList();
    public int m_activeGroup = 1;
    bool m_visible;

    public int ActiveGroup => m_activeGroup;
    public static bool IsVisible() => instance && instance.m_visible;
    public bool IsContainerOpen() => m_currentContainer != null;

    public static InventoryGui Create()
    {
        // The game's inventory screen comes from its scene; this stub builds it in code with fixed
        // positions.
        var root = GuiBuild.Rect("InventoryGui", null, 0, 0, 1920, 1080);
        var g = instance = root.gameObject.AddComponent<InventoryGui>();
        g.m_player = GuiBuild.Rect("Player", root, 0, -50, 570, 300);
        g.m_playerGrid = Grid("PlayerGrid", g.m_player, -10, -20);
        var c = g.m_container = GuiBuild.Rect("Container", root, 0, 300, 570, 340);
        var bkg = GuiBuild.Rect("Bkg", c, 0, 0, 0, 0, typeof(Image));
        bkg.anchorMin = Vector2.zero;
        bkg.anchorMax = Vector2.one;
        g.m_containerName = GuiBuild.Text("container_name", c, "", 0, 155, 400, 24);
        g.m_takeAllButton = GuiBuild.Button("TakeAll", c, "Take all", -200, -155, 140, 24);
        g.m_stackAllButton = GuiBuild.Button("StackAll", c, "Stack all", -50, -155, 140, 24);
        g.m_containerWeight = GuiBuild.Text("weight_text", GuiBuild.Rect("Weight", c, 230, -155, 80, 24, typeof(Image)), "", 0, 0, 80, 24);
        g.m_containerGrid = Grid("ContainerGrid", c, -10, -60);
        c.gameObject.SetActive(false);
        var skills = GuiBuild.Rect("Skills", root, -600, 0, 300, 500, typeof(UIGroupHandler));
        var crafting = GuiBuild.Rect("Crafting", root, 600, 0, 300, 500, typeof(UIGroupHandler));
        g.m_uiGroups = new[] { g.m_containerGrid.m_uiGroup, g.m_playerGrid.m_uiGroup, skills.GetComponent<UIGroupHandler>(), crafting.GetComponent<UIGroupHandler>() };
        g.m_inventoryGroup = g.m_uiGroups[1];
        g.m_inventoryGroup.SetActive(true);
        foreach (var grid in new[] { g.m_playerGrid, g.m_containerGrid })
        {
            grid.m_onSelected = g.OnSelectedItem;
            grid.m_onReleased = g.OnReleasedItem;
            grid.m_onRightClick = g.OnRightClickItem;
            grid.m_onEnter = g.OnEnterElement;
            grid.CanDropDragOntoItem = g.CanDropDragOntoItem;
        }
        return g;
    }

    static InventoryGrid Grid(string name, Transform parent, float w, float h)
    {
        var rt = GuiBuild.Rect(name, parent, 0, 0, w, h, typeof(InventoryGrid), typeof(UIGroupHandler));
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        var grid = rt.GetComponent<InventoryGrid>();
        grid.m_uiGroup = rt.GetComponent<UIGroupHandler>();
        grid.m_gridRoot = GuiBuild.Rect("Root", rt, 0, 0, 0, 0);
        return grid;
    }

    public void Show(Container container = null)
    {
        m_visible = true;
        m_currentContainer = container;
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        EndDrag();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!m_visible) return;
        var player = Player.m_localPlayer;
        UpdateContainer(player);
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        UpdateGamepad();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer(Player player)
    {
        m_container.gameObject.SetActive(m_currentContainer != null);
        if (m_currentContainer == null) return;
        var inv = m_currentContainer.GetInventory();
        m_containerGrid.UpdateInventory(inv, player, m_dragItem);
        m_containerName.text = Localization.instance.Localize(m_currentContainer.m_name);
        m_containerWeight.text = Mathf.RoundToInt(inv.GetTotalWeight()).ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGamepad()
    {
        if (ZInput.GetButtonDown("JoyTabLeft")) SetActiveGroup(Mathf.Max(m_activeGroup - 1, IsContainerOpen() ? 0 : 1), true);
        if (ZInput.GetButtonDown("JoyTabRight")) SetActiveGroup(Mathf.Min(m_activeGroup + 1, m_uiGroups.Length - 1), true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveGroup(int index, bool playSound)
    {
        m_activeGroup = index;
        for (int i = 0; i < m_uiGroups.Length; i++) m_uiGroups[i].SetActive(i == index);
        if (playSound && Player.m_localPlayer) m_setActiveGroupEffects.Create(Player.m_localPlayer.transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetActiveGroup(UIGroupHandler group, bool playSound) => SetActiveGroup(Array.IndexOf(m_uiGroups, group), playSound);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (m_dragGo != null)
        {
            if (grid.DropItem(m_dragInventory, m_dragItem, m_dragAmount, pos)) EndDrag();
            return;
        }
        if (item == null) return;
        if (mod == InventoryGrid.Modifier.Move)
        {
            if (m_currentContainer != null)
                (grid == m_containerGrid ? Player.m_localPlayer.GetInventory() : m_currentContainer.GetInventory()).MoveItemToThis(grid.GetInventory(), item);
            return;
        }
        m_dragItem = item;
        m_dragInventory = grid.GetInventory();
        m_dragAmount = mod == InventoryGrid.Modifier.Split ? Mathf.Max(1, item.m_stack / 2) : item.m_stack;
        m_dragGo = new GameObject("drag");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnReleasedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (m_dragGo != null && (grid.GetInventory() != m_dragInventory || pos != m_dragItem.m_gridPos))
            OnSelectedItem(grid, item, pos, InventoryGrid.Modifier.Select);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos) => Player.m_localPlayer.UseItem(grid.GetInventory(), item, true);

    public void OnEnterElement(InventoryGrid grid, InventoryElement element) { }

    public bool CanDropDragOntoItem(ItemDrop.ItemData item) => true;

    void EndDrag()
    {
        if (m_dragGo != null) Destroy(m_dragGo);
        m_dragGo = null;
        m_dragItem = null;
        m_dragInventory = null;
        m_dragAmount = 0;
    }
}

static class GuiBuild
{
    public static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h, params Type[] comps)
    {
        var types = new Type[comps.Length + 1];
        types[0] = typeof(RectTransform);
        comps.CopyTo(types, 1);
        var rt = (RectTransform)new GameObject(name, types).transform;
        if (parent != null) rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    public static TMP_Text Text(string name, Transform parent, string text, float x, float y, float w, float h)
    {
        var t = Rect(name, parent, x, y, w, h, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        t.text = text;
        t.fontSize = 18;
        return t;
    }

    public static Button Button(string name, Transform parent, string label, float x, float y, float w, float h)
    {
        var b = Rect(name, parent, x, y, w, h, typeof(Image), typeof(Button));
        var t = Text("Label", b, label, 0, 0, 0, 0);
        t.rectTransform.anchorMin = Vector2.zero;
        t.rectTransform.anchorMax = Vector2.one;
        return b.GetComponent<Button>();
    }
}

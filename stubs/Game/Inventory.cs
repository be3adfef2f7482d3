// Stand-in for the game's grid inventory, written for the mods in this repo: stacking, placing, stack-all and saving through ZPackage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    public string m_name;
    public int m_width, m_height;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    /// <summary>
    /// Stacks match by shared name alone here, whereas the game also requires equal quality and
    /// variant before merging.
    /// </summary>
    static bool Same(ItemDrop.ItemData a, ItemDrop.ItemData b) => a != b && a.m_shared.m_name == b.m_shared.m_name;

    int Room(ItemDrop.ItemData item)
    {
        int max = item.m_shared.m_maxStackSize;
        return m_inventory.Where(s => Same(s, item)).Sum(s => Math.Max(0, max - s.m_stack))
            + Math.Max(0, m_width * m_height - m_inventory.Count) * max;
    }

    void Put(ItemDrop.ItemData item)
    {
        int max = item.m_shared.m_maxStackSize;
        foreach (var s in m_inventory)
        {
            if (item.m_stack == 0 || !Same(s, item) || s.m_stack >= max) continue;
            int n = Math.Min(max - s.m_stack, item.m_stack);
            s.m_stack += n;
            item.m_stack -= n;
        }
        while (item.m_stack > max)
        {
            var c = item.Clone();
            c.m_stack = max;
            item.m_stack -= max;
            c.m_gridPos = FindEmptySlot(false);
            m_inventory.Add(c);
        }
        if (item.m_stack == 0) return;
        item.m_gridPos = FindEmptySlot(false);
        m_inventory.Add(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (Room(item) < item.m_stack) return false;
        Put(item);
        Changed();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos) => AddItem(item, item.m_stack, pos.x, pos.y, false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool topFirst)
    {
        var at = GetItemAt(x, y);
        if (at == null)
        {
            var placed = amount == item.m_stack ? item : item.Clone();
            placed.m_stack = amount;
            placed.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(placed);
        }
        else if (Same(at, item) && at.m_stack + amount <= at.m_shared.m_maxStackSize)
            at.m_stack += amount;
        else
            return false;
        Changed();
        return true;
    }

    static ItemDrop.ItemData FromPrefab(string name)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(name);
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        return item;
    }

    public ItemDrop.ItemData AddItem(string name, int stack)
    {
        var item = FromPrefab(name);
        item.m_stack = stack;
        if (!AddItem(item)) return null;
        return m_inventory.Contains(item) ? item : m_inventory.Last(s => s.m_shared.m_name == item.m_shared.m_name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) => Room(item) >= (stack < 0 ? item.m_stack : stack);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item)
    {
        bool removed = m_inventory.Remove(item);
        Changed();
        return removed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (!AddItem(item)) return false;
        fromInventory.RemoveItem(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return new Vector2i(-1, -1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetTotalWeight() => m_inventory.Sum(i => i.GetWeight());

    /// <summary>
    /// Lists equipped items in this stub, whereas in the game it lists items whose durability is
    /// below their maximum, which a workbench can repair.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetWornItems(List<ItemDrop.ItemData> worn) => worn.AddRange(m_inventory.Where(i => i.m_equipped));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetAmmoItem(string ammoName, string matchPrefabName = null) =>
        m_inventory.Find(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo && i.m_shared.m_ammoType == ammoName);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int StackAll(Inventory fromInventory, bool message)
    {
        int moved = 0;
        foreach (var item in fromInventory.m_inventory.ToList())
        {
            if (Player.m_localPlayer.IsItemEquiped(item) || !m_inventory.Exists(i => Same(i, item))) continue;
            int n = Math.Min(Room(item), item.m_stack);
            if (n == 0) continue;
            var part = item;
            if (n == item.m_stack)
                fromInventory.m_inventory.Remove(item);
            else
            {
                part = item.Clone();
                part.m_stack = n;
                item.m_stack -= n;
            }
            Put(part);
            moved += n;
        }
        Changed();
        fromInventory.Changed();
        if (message && moved > 0) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Stacked " + moved + " items");
        return moved;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Changed(bool a = false, bool b = false) => m_onChanged?.Invoke();

    public int NrOfItems() => m_inventory.Count;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public string GetName() => m_name;

    /// <summary>
    /// Writes only the prefab name, stack, position, worn flag and custom data, with no version
    /// number; the game's format also stores durability, quality, variant and crafter.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var i in m_inventory)
        {
            pkg.Write(i.m_dropPrefab.name);
            pkg.Write(i.m_stack);
            pkg.Write(i.m_gridPos.x);
            pkg.Write(i.m_gridPos.y);
            pkg.Write(i.m_equipped);
            pkg.Write(i.m_customData.Count);
            foreach (var kv in i.m_customData)
            {
                pkg.Write(kv.Key);
                pkg.Write(kv.Value);
            }
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--)
        {
            var item = FromPrefab(pkg.ReadString());
            item.m_stack = pkg.ReadInt();
            int x = pkg.ReadInt(), y = pkg.ReadInt();
            item.m_equipped = pkg.ReadBool();
            for (int c = pkg.ReadInt(); c > 0; c--) item.m_customData[pkg.ReadString()] = pkg.ReadString();
            AddItem(item, item.m_stack, x, y, false);
        }
        Changed();
    }
}

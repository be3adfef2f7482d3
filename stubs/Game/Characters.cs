// Stand-in for the game's characters, player and skills, written for the mods in this repo: host-set movement state, equipment, food, hotbar, death and crafting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public Vector3 m_velocity;
    public bool m_onGround = true, m_swimming, m_inInterior, m_running, m_crouching, m_dead, m_attacking, m_dodging, m_takeInput = true;

    public bool IsDead() => m_dead;
    public bool IsOnGround() => m_onGround;
    public bool IsSwimming() => m_swimming;
    public bool InInterior() => m_inInterior;
    public Vector3 GetVelocity() => m_velocity;
    public bool IsRunning() => m_running;
    public bool IsCrouching() => m_crouching;
    public bool InAttack() => m_attacking;
    public bool InDodge() => m_dodging;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool queue = false)
    {
        if (this == Player.m_localPlayer) MessageHud.instance?.ShowMessage(type, msg, amount, icon);
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public ItemDrop.ItemData m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem, m_rightItem, m_leftItem;
    ItemDrop.ItemData m_noSlot;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;

    ref ItemDrop.ItemData Slot(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: return ref m_helmetItem;
            case ItemDrop.ItemData.ItemType.Chest: return ref m_chestItem;
            case ItemDrop.ItemData.ItemType.Legs: return ref m_legItem;
            case ItemDrop.ItemData.ItemType.Shoulder: return ref m_shoulderItem;
            case ItemDrop.ItemData.ItemType.Utility: return ref m_utilityItem;
            case ItemDrop.ItemData.ItemType.Trinket: return ref m_trinketItem;
            case ItemDrop.ItemData.ItemType.Ammo: return ref m_ammoItem;
            case ItemDrop.ItemData.ItemType.Bow: case ItemDrop.ItemData.ItemType.Shield: return ref m_leftItem;
            // A two-handed weapon takes only the right hand here and leaves m_leftItem equipped,
            // whereas the game also unequips the left hand.
            case ItemDrop.ItemData.ItemType.OneHandedWeapon: case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch: case ItemDrop.ItemData.ItemType.Tool: return ref m_rightItem;
        }
        return ref m_noSlot;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (!m_inventory.ContainsItem(item) || InAttack() || InDodge() || !item.IsEquipable()) return false;
        ref var slot = ref Slot(item);
        if (Unsafe.AreSame(ref slot, ref m_noSlot)) return false;
        if (slot != null && slot != item) UnequipItem(slot, false);
        slot = item;
        item.m_equipped = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        ref var slot = ref Slot(item);
        if (slot == item) slot = null;
        item.m_equipped = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && Slot(item) == item;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ToggleEquipped(ItemDrop.ItemData item)
    {
        if (!item.IsEquipable()) return false;
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (!inventory.ContainsItem(item)) return;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable)
        {
            if (this is Player p && p.EatFood(item)) inventory.RemoveItem(item, 1);
        }
        else if (item.IsEquipable())
            ToggleEquipped(item);
    }
}

public class Player : Humanoid
{
    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time;
    }

    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Skills m_skills = new Skills();
    public float m_maxCarryWeight = 300f;
    public List<Food> m_foods = new List<Food>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);

    /// <summary>
    /// Returns a flag set by the host, whereas the game's TakeInput is false while chat, the
    /// console or a menu is open.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => m_takeInput;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!TakeInput()) return;
        for (int i = 1; i <= 8; i++)
            if (Input.GetKeyDown(KeyCode.Alpha0 + i)) UseHotbarItem(i);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        var item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(m_inventory, item, false);
    }

    /// <summary>
    /// Empty in this stub, unlike the game's, which runs the player's per-physics-step updates.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate() { }

    /// <summary>
    /// Empty in this stub, whereas the game's OnJump spends stamina.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnJump() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        // Only the three-food limit is checked here, whereas the game also refuses a food that is
        // already active until it is close to running out.
        if (m_foods.Count >= 3) return false;
        m_foods.Add(new Food { m_name = item.m_shared.m_name, m_item = item, m_time = item.m_shared.m_foodBurnTime });
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_customData.Count);
        foreach (var kv in m_customData)
        {
            pkg.Write(kv.Key);
            pkg.Write(kv.Value);
        }
        m_inventory.Save(pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_customData.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) m_customData[pkg.ReadString()] = pkg.ReadString();
        m_inventory.Load(pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateTombStone()
    {
        var go = new GameObject("Player_tombstone");
        go.transform.position = transform.position;
        var items = m_inventory.GetAllItems().ToList();
        var box = go.AddComponent<Container>();
        box.m_name = "Tombstone";
        box.m_width = m_inventory.GetWidth();
        box.m_height = Math.Max(m_inventory.GetHeight(), (items.Count + box.m_width - 1) / box.m_width);
        foreach (var item in items)
        {
            if (IsItemEquiped(item)) UnequipItem(item, false);
            box.GetInventory().MoveItemToThis(m_inventory, item);
        }
    }

    public void OnDeath()
    {
        m_dead = true;
        CreateTombStone();
    }

    public bool CraftItem(Recipe recipe)
    {
        int Count(Piece.Requirement r) => m_inventory.GetAllItems().Where(i => i.m_dropPrefab?.name == r.m_resItem.name).Sum(i => i.m_stack);
        if (recipe.m_resources.Any(r => Count(r) < r.m_amount)) return false;
        foreach (var r in recipe.m_resources)
        {
            int left = r.m_amount;
            foreach (var i in m_inventory.GetAllItems().Where(i => i.m_dropPrefab?.name == r.m_resItem.name).ToList())
            {
                int n = Math.Min(left, i.m_stack);
                m_inventory.RemoveItem(i, n);
                left -= n;
            }
        }
        return m_inventory.AddItem(recipe.m_item.name, recipe.m_amount) != null;
    }
}

public class Skills
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Jump = 100, Sneak = 101, Run = 102, Swim = 103, All = 999
    }

    [Serializable]
    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon;
        public string m_description;
        public float m_increseStep = 1f;
    }

    public static List<SkillDef> s_skillDefs = Enum.GetValues<SkillType>().Where(t => t != SkillType.None && t != SkillType.All)
        .Select(t => new SkillDef { m_skill = t, m_description = t.ToString() }).ToList();

    Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public void RaiseSkill(SkillType skill, float factor = 1f)
    {
        // Adds the factor straight to the level with no cap, whereas the game scales gains by the
        // skill's step and level and stops at 100.
        if (s_skillDefs.Exists(d => d.m_skill == skill)) m_levels[skill] = GetSkillLevel(skill) + factor;
    }

    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out var level) ? level : 0f;
}

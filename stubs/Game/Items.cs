// Stand-in for the game's items, item prefabs and recipes, written for the mods in this repo: plain data and a small prefab set.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "", m_ammoType = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public float m_weight = 1f, m_food, m_foodStamina, m_foodEitr, m_foodBurnTime, m_equipDuration;
            public Sprite[] m_icons = new Sprite[0];
            public bool m_questItem;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1;
        public Vector2i m_gridPos;
        public bool m_equipped;
        [NonSerialized] public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        public float GetWeight() => m_shared.m_weight * m_stack;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.Helmet: case ItemType.Chest: case ItemType.Legs: case ItemType.Shoulder: case ItemType.Utility:
                case ItemType.Trinket: case ItemType.Ammo: case ItemType.OneHandedWeapon: case ItemType.TwoHandedWeapon:
                case ItemType.Bow: case ItemType.Shield: case ItemType.Tool: case ItemType.Torch:
                    return true;
            }
            return false;
        }

        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1, m_minStationLevel = 1;
    public string m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        const ItemDrop.ItemData.ItemType Mat = ItemDrop.ItemData.ItemType.Material, Ammo = ItemDrop.ItemData.ItemType.Ammo,
            Food = ItemDrop.ItemData.ItemType.Consumable;
        Add("Wood", "Wood", Mat, 2f, 50);
        Add("Stone", "Stone", Mat, 2f, 50);
        Add("Resin", "Resin", Mat, 0.3f, 50);
        // In this stub, Awake builds a fixed set of inactive item prefabs under the ObjectDB
        // object and registers them in m_items; the game's ObjectDB gets its item prefabs from its
        // own assets instead.
        var mesh = new Mesh { name = "LeatherScraps", vertices = new[] { Vector3.zero, Vector3.up * 0.1f, Vector3.right * 0.1f }, triangles = new[] { 0, 1, 2 } };
        var model = new GameObject("model", typeof(MeshFilter), typeof(MeshRenderer));
        model.GetComponent<MeshFilter>().sharedMesh = mesh;
        model.GetComponent<MeshRenderer>().sharedMaterial = new Material(new Shader()) { name = "LeatherScraps_mat" };
        Add("LeatherScraps", "Leather scraps", Mat, 0.5f, 50);
        model.transform.SetParent(GetItemPrefab("LeatherScraps").transform, false);
        Add("DeerHide", "Deer hide", Mat, 1f, 50);
        Add("TrollHide", "Troll hide", Mat, 2f, 50);
        Add("ArrowWood", "Wood arrow", Ammo, 0.1f, 100).m_ammoType = "$ammo_arrows";
        Add("ArrowFlint", "Flint arrow", Ammo, 0.1f, 100).m_ammoType = "$ammo_arrows";
        Add("BoltBone", "Bone bolt", Ammo, 0.1f, 100).m_ammoType = "$ammo_bolts";
        var s = Add("CookedMeat", "Cooked meat", Food, 1f, 20);
        s.m_food = 30f; s.m_foodStamina = 10f; s.m_foodBurnTime = 1200f;
        s = Add("Raspberry", "Raspberries", Food, 0.1f, 50);
        s.m_food = 7f; s.m_foodStamina = 20f; s.m_foodBurnTime = 600f;
        Add("MeadHealthMinor", "Minor healing mead", Food, 1f, 10);
        Add("HelmetLeather", "Leather helmet", ItemDrop.ItemData.ItemType.Helmet, 1f, 1);
        Add("ArmorLeatherChest", "Leather tunic", ItemDrop.ItemData.ItemType.Chest, 5f, 1);
        Add("ArmorLeatherLegs", "Leather pants", ItemDrop.ItemData.ItemType.Legs, 5f, 1);
        Add("CapeDeerHide", "Deer hide cape", ItemDrop.ItemData.ItemType.Shoulder, 4f, 1);
        Add("BeltStrength", "Strength belt", ItemDrop.ItemData.ItemType.Utility, 1f, 1);
        Add("TrinketStone", "Stone trinket", ItemDrop.ItemData.ItemType.Trinket, 0.5f, 1);
        Add("Bow", "Crude bow", ItemDrop.ItemData.ItemType.Bow, 1f, 1);
        Add("QuestKey", "Old key", ItemDrop.ItemData.ItemType.Helmet, 0.1f, 1).m_questItem = true;
    }

    ItemDrop.ItemData.SharedData Add(string prefab, string name, ItemDrop.ItemData.ItemType type, float weight, int maxStack)
    {
        var go = new GameObject(prefab);
        go.SetActive(false);
        go.transform.SetParent(transform, false);
        var d = go.AddComponent<ItemDrop>().m_itemData;
        d.m_dropPrefab = go;
        d.m_shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = type, m_weight = weight, m_maxStackSize = maxStack };
        m_items.Add(go);
        return d.m_shared;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(g => g.name == name);
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

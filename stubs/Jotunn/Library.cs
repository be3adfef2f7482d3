// Stand-in for configs, entities and managers (Jotunn mod library), written for the mods in this repo: their custom skill, cloned item prefabs, items and recipes.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod, NoNeedForSync }

    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Configs
{
    public class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public float IncreaseStep { get; set; }

        public Skills.SkillType UID
        {
            get
            {
                uint h = 2166136261;
                foreach (char c in Identifier) h = (h ^ c) * 16777619;
                return (Skills.SkillType)(int)h;
            }
        }
    }

    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; }
        public int Amount { get; set; } = 1;
        public List<(string Item, int Amount, int AmountPerLevel)> Requirements { get; } = new List<(string, int, int)>();

        public void AddRequirement(string item, int amount, int amountPerLevel) => Requirements.Add((item, amount, amountPerLevel));
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>
        /// fixReference is ignored in this stub; in Jotunn, true makes the library swap mock
        /// references in the prefab for the matching vanilla objects.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab.GetComponent<ItemDrop>();
            ItemConfig = itemConfig;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }
        public Recipe Recipe { get; set; }
    }
}

namespace Jotunn.Managers
{
    public class SkillManager
    {
        public static SkillManager Instance { get; } = new SkillManager();

        public Skills.SkillType AddSkill(SkillConfig skillConfig)
        {
            var uid = skillConfig.UID;
            Skills.s_skillDefs.Add(new Skills.SkillDef
            {
                m_skill = uid,
                m_description = skillConfig.Description,
                m_icon = skillConfig.Icon,
                m_increseStep = skillConfig.IncreaseStep
            });
            return uid;
        }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        GameObject container;

        internal static void InvokeVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>
        /// This stub looks the base up only among ObjectDB's item prefabs; Jotunn's
        /// CreateClonedPrefab searches all loaded vanilla prefabs for the base name.
        /// </summary>
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            if (!container)
            {
                container = new GameObject("JotunnPrefabs");
                container.SetActive(false);
            }
            var clone = Object.Instantiate(ObjectDB.instance.GetItemPrefab(baseName), container.transform);
            clone.name = name;
            clone.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = clone;
            return clone;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        readonly List<CustomItem> items = new List<CustomItem>();

        public void AddItem(CustomItem customItem)
        {
            var shared = customItem.ItemDrop.m_itemData.m_shared;
            shared.m_name = customItem.ItemConfig.Name;
            shared.m_description = customItem.ItemConfig.Description;
            items.Add(customItem);
            if (ObjectDB.instance) Register(customItem, ObjectDB.instance);
        }

        internal void RegisterAll(ObjectDB db)
        {
            foreach (var item in items) Register(item, db);
        }

        static void Register(CustomItem item, ObjectDB db)
        {
            if (db.m_items.Contains(item.ItemPrefab)) return;
            var config = item.ItemConfig;
            db.m_items.Add(item.ItemPrefab);
            item.Recipe = new Recipe
            {
                m_item = item.ItemDrop,
                m_amount = config.Amount,
                m_craftingStation = config.CraftingStation,
                m_minStationLevel = config.MinStationLevel,
                m_resources = config.Requirements.Select(r => new Piece.Requirement
                {
                    m_resItem = db.GetItemPrefab(r.Item).GetComponent<ItemDrop>(),
                    m_amount = r.Amount,
                    m_amountPerLevel = r.AmountPerLevel
                }).ToArray()
            };
            db.m_recipes.Add(item.Recipe);
        }
    }
}

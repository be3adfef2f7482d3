/*
 * Registers the quiver and food bag items once Jotunn reports vanilla prefabs available, and holds
 * the helpers both use to dress a cloned prefab. Those helpers swap in a mesh with an atlas
 * texture and load textures and sprites from embedded resources. Init only subscribes
 * RegisterPrefabs. That handler unsubscribes itself before building anything, so each item is
 * created at most once even if the event fires again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using FenreNix.EquipmentSlots.Foodbag;
using UnityEngine;

namespace FenreNix.EquipmentSlots.Quiver
{
    /// <summary>
    /// Registers the craftable bag items: the quiver and the food bag, each worn in its own
    /// equipment slot.
    /// </summary>
    internal static class QuiverFeature
    {
        public static void Init()
        {
            PrefabManager.OnVanillaPrefabsAvailable += RegisterPrefabs;
        }

        private static void RegisterPrefabs()
        {
            // Removing the handler first means a later firing of the event cannot try to clone and
            // add the same prefab names a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterPrefabs;
            CreateQuiverItem();
            FoodbagFeature.CreateItem();
        }

        private static void CreateQuiverItem()
        {
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(Slots.Bags.Quiver.PrefabName, "LeatherScraps");
            ApplyModel(prefab, QuiverMesh.Build());

            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Misc;
            shared.m_maxStackSize = 1;
            shared.m_equipDuration = 1f;
            shared.m_weight = 2f;
            shared.m_icons = new Sprite[] { LoadSprite("quiver_icon.png") };

            var config = new ItemConfig();
            config.Name = "Quiver";
            config.Description = "A leather quiver with three arrow slots. " +
                "Put it in the quiver equipment slot to use it.";
            config.CraftingStation = "piece_workbench";
            // Needs a level 2 workbench, while the food bag needs only level 1.
            config.MinStationLevel = 2;
            config.AddRequirement("LeatherScraps", 15, 0);
            config.AddRequirement("DeerHide", 10, 0);
            config.AddRequirement("TrollHide", 5, 0);

            ItemManager.Instance.AddItem(new CustomItem(prefab, false, config));
        }

        /// <summary>
        /// Swaps a cloned prefab's mesh for the given one, textured with the embedded atlas,
        /// and hides every other renderer the clone brought along.
        /// </summary>
        internal static void ApplyModel(GameObject prefab, Mesh mesh)
        {
            // First throws when the clone has no MeshFilter. The renderer is taken from that same
            // object, so it is the one that draws the new mesh.
            MeshFilter filter = prefab.GetComponentsInChildren<MeshFilter>(true).First();
            MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
            filter.sharedMesh = mesh;

            Texture2D albedo = LoadTexture("quiver_atlas.png");
            // Point filtering samples single texels without blending neighbours, keeping each flat
            // atlas colour sharp.
            albedo.filterMode = FilterMode.Point;
            // The copy keeps the source material's shader and settings but takes the atlas as its
            // main texture. Assigning it on the prefab carries over to every instance spawned from
            // it.
            var material = new Material(renderer.sharedMaterial) { mainTexture = albedo };
            renderer.sharedMaterials = new Material[] { material };

            // Only the new model stays visible.
            foreach (Renderer other in prefab.GetComponentsInChildren<Renderer>(true).Where(r => r != renderer))
            {
                other.enabled = false;
            }
        }

        private static byte[] ReadResource(string name)
        {
            // The name must be the manifest resource name that the project file gives the image.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                // A missing resource fails here with its name, rather than as a null stream
                // further on.
                if (stream == null)
                {
                    throw new FileNotFoundException("Embedded resource " + name + " not found");
                }
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        internal static Texture2D LoadTexture(string name)
        {
            // The 2x2 size is a placeholder, since LoadImage resizes the texture to the decoded
            // image. The false argument to LoadImage leaves the texture readable.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage is looked up and invoked through reflection.
            typeof(ImageConversion).GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]), typeof(bool) })
                .Invoke(null, new object[] { texture, ReadResource(name), false });
            return texture;
        }

        internal static Sprite LoadSprite(string name)
        {
            Texture2D texture = LoadTexture(name);
            // The rect spans the whole texture and the pivot is its centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}

using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace FenreNix.QuickStack
{
    /// <summary>
    /// A padlock on the corner of every locked item.
    /// </summary>
    internal static class LockIcon
    {
        private static Sprite _sprite;

        /// <summary>
        /// Loaded on first use and cached, so the PNG is decoded only once.
        /// </summary>
        internal static Sprite Sprite => _sprite ?? (_sprite = Load());

        // The PNG is embedded, so the mod is still a single file.
        private static Sprite Load()
        {
            byte[] bytes;
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("lock.png"))
            using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
            {
                // Copied into memory because the image decoder takes a byte array; a missing
                // resource makes stream null and this throws.
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }

            // The 2 by 2 size is only a start; loading the image resizes the texture to the PNG's
            // real size.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: false);

            // Resolved by name at run time.
            typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) })
                .Invoke(null, new object[] { texture, bytes, false });

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }

    /// <summary>
    /// The padlock needs a GameObject it can parent below a cell. Creating one every frame for every lit
    /// cell would cost far more than the Find it replaces, so each cell keeps its lock object for good and
    /// gets it switched on and off.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
    internal static class LockOverlayPatch
    {
        private const string OverlayName = "QuickStackLock";

        private static void Postfix(InventoryGrid __instance)
        {
            Player player = Player.m_localPlayer;
            Inventory inventory = __instance.GetInventory();
            if (player == null || inventory == null) return;

            // Only your own inventory. Locks are never set outside it, but defending against a item
            // that somehow carries one avoids a padlock floating over a chest.
            bool yours = inventory == player.GetInventory();

            foreach (InventoryElement element in __instance.m_elements)
            {
                ItemDrop.ItemData item = inventory.GetItemAt(element.Position.x, element.Position.y);
                // Cells of other inventories, or empty cells, or any cell while the mod is off, are
                // never wanted, so any padlock there is hidden.
                bool wanted = QuickStackPlugin.Enabled.Value && yours && ItemLock.IsLocked(item);

                // Find before creating: this runs on every GUI update.
                Transform existing = element.transform.Find(OverlayName);
                if (existing == null)
                {
                    // No overlay is created for an unlocked item, so cells that were never locked
                    // carry no extra object.
                    if (!wanted) continue;
                    existing = CreateOverlay(element);
                }
                // Existing overlays are switched on or off instead of destroyed, matching the
                // keep-for-good rule above.
                existing.gameObject.SetActive(wanted);
            }
        }

        private static Transform CreateOverlay(InventoryElement element)
        {
            GameObject go = new GameObject(OverlayName, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(element.transform, false);

            // Top right corner.
            RectTransform rect = (RectTransform)go.transform;
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
            // The pivot and anchors are at the top right, so -4, -4 insets the 22 by 22 icon 4
            // units from that corner.
            rect.anchoredPosition = new Vector2(-4f, -4f);
            rect.sizeDelta = new Vector2(22f, 22f);

            Image image = go.GetComponent<Image>();
            image.sprite = LockIcon.Sprite;

            // The cell stays the click target, the icon is decoration.
            image.raycastTarget = false;
            return go.transform;
        }
    }

    /// <summary>
    /// Clicking an item in your own inventory with the lock shortcut locks or unlocks it instead of picking it up.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    internal static class LockToggleClickPatch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
        {
            if (!QuickStackPlugin.Enabled.Value) return true;
            if (item == null) return true;
            // Only the player's own grid toggles locks; clicks in a chest grid behave normally.
            if (grid != __instance.m_playerGrid) return true;
            // An item being dragged keeps the normal click.
            if (__instance.m_dragGo != null) return true;
            // IsPressed or IsUp is accepted because the click arrives around the button's release,
            // when IsDown may no longer hold.
            if (!QuickStackPlugin.LockBinding.IsPressed() && !QuickStackPlugin.LockBinding.IsUp()) return true;

            ItemLock.Toggle(item);
            string state = ItemLock.IsLocked(item) ? "locked" : "unlocked";
            string name = Localization.instance.Localize(item.m_shared.m_name);
            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, name + " " + state, 0, null, false);
            // Returning false skips the game's handler, so the item is not picked up.
            return false;
        }
    }

    /// <summary>
    /// Marks the span of Inventory.StackAll while the mod is on, the only time locked items are treated as equipped.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
    internal static class StackAllScopePatch
    {
        // Read by LockedLooksEquippedPatch, which makes it a no-op everywhere else.
        internal static bool Active;

        private static void Prefix() => Active = QuickStackPlugin.Enabled.Value;

        /// <summary>
        /// A Finalizer runs even when StackAll throws, so Active can never stay stuck at true.
        /// </summary>
        private static void Finalizer() => Active = false;
    }

    /// <summary>
    /// While "stack all" runs a locked item reports itself as equipped, so the game leaves it where it is.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.IsItemEquiped))]
    internal static class LockedLooksEquippedPatch
    {
        private static void Postfix(ItemDrop.ItemData item, ref bool __result)
        {
            // Outside StackAll, Active is false, so locked items never look equipped to the rest
            // of the game.
            if (StackAllScopePatch.Active && ItemLock.IsLocked(item))
            {
                __result = true;
            }
        }
    }

    /// <summary>
    /// Locks only live in your own inventory: any item in another inventory loses its lock when that inventory changes.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "Changed")]
    internal static class ClearLocksOutsidePlayerPatch
    {
        private static void Postfix(Inventory __instance)
        {
            Player player = Player.m_localPlayer;
            if (!QuickStackPlugin.Enabled.Value) return;
            // The player's own inventory is left alone; every other inventory drops the lock flag
            // on each change.
            if (player == null || __instance == player.GetInventory()) return;

            foreach (ItemDrop.ItemData item in __instance.GetAllItems())
            {
                // Items moved into a chest therefore lose their lock, so a lock never comes back
                // into the inventory with them.
                ItemLock.Unlock(item);
            }
        }
    }
}

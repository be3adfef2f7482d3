/*
 * Draws arrow and eat-key hints on the HUD by cloning the game's food rows. A Harmony postfix on
 * Hud.Update calls FoodHud.Update every frame. The first frame that finds a quiver or food bag
 * equipped runs Build, which copies the rows into static arrays that all later calls share. Each
 * frame then moves the arrow rows beside the gamepad hint and fills their icons and labels from
 * the quiver slots and the configured keys. If the game destroys the copied source rows, the next
 * frame builds again; any exception instead sets _failed and stops every later update.
 */
using System;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using FenreNix.EquipmentSlots.Slots;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FenreNix.EquipmentSlots.Quiver
{
    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    static class HudUpdatePatch
    {
        /// <summary>
        /// Runs after the vanilla HUD update, so the copies are adjusted once the game's own food
        /// rows are set for the frame.
        /// </summary>
        static void Postfix(Hud __instance) => FoodHud.Update(__instance);
    }

    static class FoodHud
    {
        /// <summary>
        /// Adds one arrow row per quiver slot, copied from the HUD's food rows, showing the arrow's icon
        /// and its hotkey, and an eat-key label beside each food timer while the food bag is equipped.
        /// </summary>
        public static void Update(Hud hud)
        {
            var player = Player.m_localPlayer;
            // Both bags resolve to null without a local player, which keeps the build from
            // starting and hides any rows already built.
            var quiver = player != null ? Bags.Quiver.EquippedInventory() : null;
            var foodbag = player != null ? Bags.Foodbag.EquippedInventory() : null;

            // _failed is set only by the catch blocks below and nothing here clears it, so one
            // failure turns the display off for the rest of the session.
            if (_failed) return;

            // Unity objects compare equal to null once destroyed, so a missing source or copied
            // row means the HUD hierarchy was replaced.
            if (_built && (_sourceRows[0] == null || _arrowRows[0] == null))
            {
                _built = false; // the game rebuilt the HUD
                EquipmentSlotsPlugin.Log.LogInfo("Food HUD was rebuilt by the game, copying it again");
            }
            if (!_built)
            {
                // Nothing is cloned until a bag is first equipped; after that the rows stay in
                // place and are only hidden when their bag is removed.
                if (quiver == null && foodbag == null) return;
                try { Build(hud); }
                catch (Exception e)
                {
                    _failed = true;
                    EquipmentSlotsPlugin.Log.LogError($"Could not build the food/arrow HUD: {e}");
                    return; // the vanilla display stays untouched
                }
            }

            // Redone every frame because the right edge is taken from the gamepad hint's current
            // text bounds.
            try { PlaceArrowRows(hud); }
            catch (Exception e)
            {
                _failed = true;
                EquipmentSlotsPlugin.Log.LogError($"The arrow display stopped working: {e}");
                return;
            }

            // Compared by reference below to pick out the arrow stack the player has equipped.
            var equippedAmmo = player != null ? player.GetAmmoItem() : null;
            for (var i = 0; i < _rows; i++)
            {
                // Quiver slot i is read at column i of row 0, matching the one-row quiver
                // inventory.
                var arrow = quiver?.GetItemAt(i, 0);
                var hasArrow = arrow != null;
                // The row follows the quiver, while the icon and label follow the slot, so an
                // empty slot shows the row without its icon and key.
                _arrowRows[i].SetActive(quiver != null);
                _arrowIcons[i].gameObject.SetActive(hasArrow);
                _arrowLabels[i].gameObject.SetActive(hasArrow);
                if (hasArrow)
                {
                    var equipped = arrow == equippedAmmo;
                    _arrowIcons[i].sprite = arrow.GetIcon();
                    // The equipped stack is drawn at full opacity and the others at 60%.
                    _arrowIcons[i].color = new Color(1f, 1f, 1f, equipped ? 1f : 0.6f);
                    _arrowLabels[i].text = ShortcutName(EquipmentSlotsPlugin.ArrowKeys[i].Value);
                    _arrowLabels[i].color = equipped ? new Color(1f, 0.85f, 0.4f) : Color.white;
                }

                _keyLabels[i].gameObject.SetActive(foodbag != null);
                // Only the main key is shown here, without modifiers, unlike the arrow labels.
                if (foodbag != null) _keyLabels[i].text = EquipmentSlotsPlugin.EatKeys[i].Value.MainKey.ToString();
            }
        }

        /// <summary>
        /// Joins modifiers and then the main key with "+". For example, LeftShift with Alpha2 gives
        /// "Shift+2", and an unbound shortcut gives "-".
        /// </summary>
        static string ShortcutName(KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None) return "-";
            var pieces = shortcut.Modifiers.Select(KeyName).Concat(new[] { KeyName(shortcut.MainKey) });
            return string.Join("+", pieces);
        }

        /// <summary>
        /// Strips side prefixes and shortens names: LeftControl becomes Ctrl, Alpha5 becomes 5 and
        /// Keypad7 becomes Num7. If nothing is left, the full name is returned.
        /// </summary>
        static string KeyName(KeyCode key)
        {
            var name = key.ToString()
                .Replace("Left", "").Replace("Right", "")
                .Replace("Control", "Ctrl").Replace("Alpha", "").Replace("Keypad", "Num");
            return name.Length > 0 ? name : key.ToString();
        }

        /// <summary>
        /// True once the rows are cloned and the arrays below are filled; cleared when the game
        /// rebuilds the HUD.
        /// </summary>
        static bool _built;
        static bool _failed;
        /// <summary>
        /// Every per-row array below is indexed by quiver slot and sized _rows by Build.
        /// </summary>
        static GameObject[] _arrowRows;
        static RectTransform[] _sourceRows;
        /// <summary>
        /// Source positions taken at build time; arrow rows are offset from these rather than from
        /// their own current position, so the offset does not accumulate from frame to frame.
        /// </summary>
        static Vector2[] _sourcePositions;
        static Image[] _arrowIcons;
        static TMP_Text[] _arrowLabels;
        static TMP_Text[] _keyLabels;
        static int _rows;

        static void Build(Hud hud)
        {
            // Capped by both counts: for example, a 4-slot quiver with 3 food rows gives 3 arrow
            // rows, and the fourth slot gets no HUD row.
            _rows = Mathf.Min(Bags.Quiver.Slots, hud.m_foodIcons.Length);
            _arrowRows = new GameObject[_rows];
            _sourceRows = new RectTransform[_rows];
            _sourcePositions = new Vector2[_rows];
            _arrowIcons = new Image[_rows];
            _arrowLabels = new TMP_Text[_rows];
            _keyLabels = new TMP_Text[_rows];

            // dump first: any mismatch with the expected layout must surface without breaking the vanilla display
            EquipmentSlotsPlugin.Log.LogInfo("Food HUD hierarchy:\n" + Dump(hud.m_foodIcons[0].transform.parent.parent, 0, 3));

            // Eat-key labels sit left of their food timers by the configured distance.
            var keyOffset = new Vector2(-EquipmentSlotsPlugin.FoodKeyHudOffsetX.Value, 0f);
            for (var i = 0; i < _rows; i++)
            {
                // quiver slot i is copied from food row _rows - 1 - i
                var source = hud.m_foodIcons[_rows - 1 - i].transform.parent;
                // The copy is a sibling of its source row, so it shares the same parent layout and
                // scaling.
                var arrowRow = UnityEngine.Object.Instantiate(source.gameObject, source.parent);
                arrowRow.name = "BribezoArrowRow" + i;

                _sourceRows[i] = (RectTransform)source;
                _sourcePositions[i] = _sourceRows[i].anchoredPosition;
                _arrowRows[i] = arrowRow;
                // Takes the first Image below the row root, skipping any Image on the root itself;
                // if there is none, First throws and Update sets _failed.
                _arrowIcons[i] = arrowRow.GetComponentsInChildren<Image>(true).First(img => img.gameObject != arrowRow);
                // No wrapping with overflow lets longer labels such as "Shift+Num7" extend past
                // the copied text box.
                _arrowLabels[i] = arrowRow.GetComponentInChildren<TMP_Text>(true);
                _arrowLabels[i].textWrappingMode = TextWrappingModes.NoWrap;
                _arrowLabels[i].overflowMode = TextOverflowModes.Overflow;
                // Key label i is copied from food timer i, while arrow row i comes from the
                // reversed food row.
                _keyLabels[i] = Copy(hud.m_foodTime[i], keyOffset);
                _keyLabels[i].textWrappingMode = TextWrappingModes.NoWrap;
                _keyLabels[i].overflowMode = TextOverflowModes.Overflow;
            }
            // Set only after every row is built; an exception above leaves it false, and Update
            // then sets _failed.
            _built = true;
        }

        // Places the arrow rows to the right of the gamepad hint (icon, name, cooldown).
        static void PlaceArrowRows(Hud hud)
        {
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so index 2
            // is the icon's top-right corner.
            var corners = new Vector3[4];
            hud.m_gpIcon.rectTransform.GetWorldCorners(corners);
            var right = corners[2].x;
            foreach (var text in new TMP_Text[] { hud.m_gpName, hud.m_gpCooldown })
            {
                if (text == null) continue;
                // textBounds is in the text's local space, so its right edge is transformed to
                // world x before it is compared with the icon.
                var textRight = text.transform.TransformPoint(new Vector3(text.textBounds.max.x, 0f, 0f)).x;
                right = Mathf.Max(right, textRight);
            }
            for (var i = 0; i < _rows; i++)
            {
                var row = _sourceRows[i];
                row.GetWorldCorners(corners);
                var scale = row.lossyScale.x;
                // World distance from the source row's left edge to the hint's right edge, turned
                // into the row's units. For example, a right edge at 800, a row left edge at 500
                // and a scale of 2 give 150, plus the configured offset.
                var x = (right - corners[0].x) / scale + EquipmentSlotsPlugin.ArrowHudOffsetX.Value;
                ((RectTransform)_arrowRows[i].transform).anchoredPosition = _sourcePositions[i] + new Vector2(x, 0f);
            }
        }

        /// <summary>
        /// Clones the component's object beside the original, shifts it by offset and returns the
        /// same component type from the clone. The original must sit on a RectTransform.
        /// </summary>
        static T Copy<T>(T original, Vector2 offset) where T : Component
        {
            var copy = UnityEngine.Object.Instantiate(original.gameObject, original.transform.parent);
            copy.name = "Bribezo" + original.name;
            ((RectTransform)copy.transform).anchoredPosition += offset;
            return copy.GetComponent<T>();
        }

        /// <summary>
        /// Builds an indented tree, two spaces per level, of names, anchored positions, sizes and
        /// component types, and stops descending at maxDepth.
        /// </summary>
        static string Dump(Transform t, int depth, int maxDepth)
        {
            var sb = new StringBuilder();
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            if (t is RectTransform rt)
                sb.Append($"  pos={rt.anchoredPosition} size={rt.sizeDelta}");
            sb.Append("  [").Append(string.Join(",", Array.ConvertAll(t.GetComponents<Component>(), c => c.GetType().Name))).Append("]\n");
            if (depth < maxDepth)
                foreach (Transform child in t)
                    sb.Append(Dump(child, depth + 1, maxDepth));
            return sb.ToString();
        }
    }
}

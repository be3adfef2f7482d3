/*
 * A Harmony prefix on the game's Settings.InitializeTabs adds a Key Bindings tab to the settings
 * screen before the tabs are set up. It finds the tab handler and the keyboard settings page, then
 * copies the last tab that has both a button and a page. It builds an empty page panel the same
 * size as that tab's page and gives it a KeyBindingsTab component, styled from one of the game's
 * key buttons and its mouse sensitivity text. It appends the new button and page to
 * handler.m_tabs, and logs any failure instead of throwing.
 */
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.SettingsGui;

namespace FenreNix.KeyBindings
{
    [HarmonyPatch(typeof(Settings), "InitializeTabs")]
    internal static class InitializeTabsPatch
    {
        /// <summary>
        /// Static, so the layout dump is logged only on the first install in each process.
        /// </summary>
        private static bool _dumped;

        /// <summary>
        /// The prefix returns void, so the original InitializeTabs still runs afterward and finds
        /// the added entry in m_tabs.
        /// </summary>
        private static void Prefix(Settings __instance)
        {
            try
            {
                Install(__instance);
            }
            catch (System.Exception e)
            {
                KeyBindingsPlugin.Log.LogError($"Could not add the Key Bindings tab: {e}");
            }
        }

        private static void Install(Settings settings)
        {
            // Nothing is added when the plugin is switched off or Registry has nothing to show.
            if (!KeyBindingsPlugin.Enabled.Value || !Registry.HasAny) return;

            var handler = settings.GetComponentInChildren<TabHandler>();
            // The true flag also searches inactive children, so the keyboard page is found even
            // when it is hidden.
            var keyboard = settings.GetComponentInChildren<KeyboardMouseSettings>(true);
            if (handler == null || keyboard == null)
            {
                KeyBindingsPlugin.Log.LogWarning(
                    "The settings screen looks different than expected, no Key Bindings tab added");
                return;
            }

            // Copy an existing tab (button and page)
            var template = handler.m_tabs.LastOrDefault(
                t => t.m_button != null && t.m_page != null);
            // LastOrDefault gives null when no tab has both a button and a page.
            if (template == null)
            {
                KeyBindingsPlugin.Log.LogWarning(
                    "No existing settings tab found to copy, no Key Bindings tab added");
                return;
            }

            // Widget template: one of the game's own key buttons
            var keyRow = keyboard.m_keys.Count > 0 ? keyboard.m_keys[0].m_keyTransform : null;
            // keyRow is null when m_keys is empty, which leaves keyButton null and stops the
            // install below.
            var keyButton = keyRow != null ? keyRow.GetComponentInChildren<Button>(true) : null;
            if (keyButton == null || keyboard.m_mouseSensitivityText == null)
            {
                KeyBindingsPlugin.Log.LogWarning(
                    "Could not find the key button style of the game, no Key Bindings tab added");
                return;
            }

            if (!_dumped)
            {
                _dumped = true;
                KeyBindingsPlugin.Log.LogInfo(
                    "Settings tab bar:\n" + UiDump.Describe(template.m_button.transform.parent, 2));
                KeyBindingsPlugin.Log.LogInfo(
                    "Settings page (template):\n" + UiDump.Describe(template.m_page, 2));
                KeyBindingsPlugin.Log.LogInfo(
                    "Key button (template):\n" + UiDump.Describe(keyButton.transform, 3));
            }

            // Page: its own panel next to the template page
            var pageGo = new GameObject("BribezoKeyBindingsPage", typeof(RectTransform));
            var page = (RectTransform)pageGo.transform;
            // SetParent with false keeps local values, and the lines after it copy the template
            // page's anchors, pivot, position and size, so the new page fills the same area.
            page.SetParent(template.m_page.parent, false);
            page.anchorMin = template.m_page.anchorMin;
            page.anchorMax = template.m_page.anchorMax;
            page.pivot = template.m_page.pivot;
            page.anchoredPosition = template.m_page.anchoredPosition;
            page.sizeDelta = template.m_page.sizeDelta;
            // The page starts hidden.
            pageGo.SetActive(false);
            pageGo.AddComponent<KeyBindingsTab>().Configure(keyButton, keyboard.m_mouseSensitivityText);

            // Tab button: a copy of an existing one
            var buttonGo = Object.Instantiate(template.m_button.gameObject, template.m_button.transform.parent);
            buttonGo.name = "BribezoKeyBindingsTab";
            var button = buttonGo.GetComponent<Button>();
            // A new event drops any listeners copied from the template button, so clicking the
            // copy does not run the old tab's actions.
            button.onClick = new Button.ButtonClickedEvent();

            var newButton = (RectTransform)buttonGo.transform;
            var oldButton = (RectTransform)template.m_button.transform;
            // Inactive texts are included; every text outside the KeyHint child gets the new
            // label.
            foreach (var text in buttonGo.GetComponentsInChildren<TMP_Text>(true))
            {
                if (!IsInside(text.transform, "KeyHint", newButton)) text.text = "Key Bindings";
            }

            // Move the tab key hint from the copied tab to the new one
            var oldHint = oldButton.Find("KeyHint");
            var newHint = newButton.Find("KeyHint");
            // The copied tab's key hint is hidden, and its entry in m_tabKeyHints is pointed at
            // the new button's hint instead.
            if (oldHint != null && newHint != null)
            {
                oldHint.gameObject.SetActive(false);
                var hints = settings.m_tabKeyHints;
                for (int i = 0; i < hints.Length; i++)
                {
                    if (hints[i] == oldHint.gameObject) hints[i] = newHint.gameObject;
                }
            }

            // Without a layout group, place it right of the copied tab
            if (newButton.parent.GetComponent<LayoutGroup>() == null)
            {
                // Without a layout group the copy sits on top of the original, so it is shifted
                // right by the original's width plus 8 units.
                newButton.anchoredPosition = oldButton.anchoredPosition +
                                              new Vector2(oldButton.rect.width + 8f, 0);
            }

            // m_default false keeps the new tab from being the one selected at start.
            handler.m_tabs.Add(new TabHandler.Tab
            {
                m_button = button,
                m_page = page,
                m_default = false,
                m_onClick = new UnityEngine.Events.UnityEvent()
            });
        }

        /// <summary>
        /// Walks from child up through its parents, stopping before root, and reports whether any
        /// of them, child included, has the given name; root itself is never checked.
        /// </summary>
        private static bool IsInside(Transform child, string ancestorName, Transform root)
        {
            for (Transform t = child; t != null && t != root; t = t.parent)
            {
                if (t.name == ancestorName) return true;
            }
            return false;
        }
    }
}

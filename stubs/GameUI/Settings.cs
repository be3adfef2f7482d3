// Stand-in for the game's settings screen, written for the mods in this repo: tabs with pages, a controls page, back and OK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScrollRectEnsureVisible : MonoBehaviour { }

namespace Valheim.SettingsGui
{
    public delegate void OkActionCompletedHandler();

    public interface ISettingsTab
    {
        event Action<string, int> SharedSettingChanged;
        void Initialize();
        void OnTabOpen(Button backButton, Button okButton);
        void OnBack();
        void OnOkAsync(OkActionCompletedHandler okActionCompletedCallback);
        void OnSharedSettingChanged(string setting, int value);
        void Terminate();
    }

    public class TabHandler : MonoBehaviour
    {
        [Serializable]
        public class Tab
        {
            public Button m_button;
            public RectTransform m_page;
            public bool m_default;
            public UnityEvent m_onClick = new UnityEvent();
        }

        public List<Tab> m_tabs = new List<Tab>();

        public void Init()
        {
            for (int i = 0; i < m_tabs.Count; i++)
            {
                int index = i;
                m_tabs[i].m_button.onClick.AddListener(() => SetActiveTab(index));
            }
        }

        public void SetActiveTab(int index)
        {
            for (int i = 0; i < m_tabs.Count; i++) m_tabs[i].m_page.gameObject.SetActive(i == index);
            m_tabs[index].m_page.GetComponent<ISettingsTab>()?.OnTabOpen(Settings.instance.m_backButton, Settings.instance.m_okButton);
            m_tabs[index].m_onClick?.Invoke();
        }
    }

    public class KeyboardMouseSettings : MonoBehaviour, ISettingsTab
    {
        [Serializable]
        public class KeySetting
        {
            public string m_keyName;
            public RectTransform m_keyTransform;
        }

        public List<KeySetting> m_keys = new List<KeySetting>();
        public TMP_Text m_mouseSensitivityText;
        public event Action<string, int> SharedSettingChanged;
        public void Initialize() { }
        public void OnTabOpen(Button backButton, Button okButton) { }
        public void OnBack() { }
        /// <summary>
        /// This stub saves nothing and calls the callback at once; the game's keyboard settings
        /// apply and save the key bindings before reporting completion.
        /// </summary>
        public void OnOkAsync(OkActionCompletedHandler okActionCompletedCallback) => okActionCompletedCallback();
        public void OnSharedSettingChanged(string setting, int value) { }
        public void Terminate() { }
    }

    public class Settings : MonoBehaviour
    {
        public static Settings instance;
        public GameObject[] m_tabKeyHints;
        public Button m_backButton, m_okButton;
        public bool m_navigationBlocked;
        public TabHandler m_tabHandler;

        public static Settings Create()
        {
            // The game's settings screen comes from a prefab; this stub builds three tabs in code,
            // with only one key row and a sensitivity label on the controls page.
            var root = GuiBuild.Rect("Settings", null, 0, 0, 1920, 1080);
            var s = instance = root.gameObject.AddComponent<Settings>();
            s.m_tabHandler = GuiBuild.Rect("Tabs", root, 0, 420, 800, 60, typeof(TabHandler)).GetComponent<TabHandler>();
            var pages = GuiBuild.Rect("Pages", root, 0, -40, 1200, 700);
            string[] names = { "Gameplay", "Controls", "Graphics" };
            s.m_tabKeyHints = new GameObject[2];
            for (int i = 0; i < names.Length; i++)
            {
                var button = GuiBuild.Button(names[i], s.m_tabHandler.transform, names[i], (i - 1) * 200, 0, 160, 40);
                var hint = GuiBuild.Text("KeyHint", button.transform, i == 0 ? "LB" : "RB", 0, 32, 40, 20).gameObject;
                hint.SetActive(i != 1);
                if (i != 1) s.m_tabKeyHints[i / 2] = hint;
                var page = GuiBuild.Rect(names[i], pages, 0, 0, 1200, 700);
                s.m_tabHandler.m_tabs.Add(new TabHandler.Tab { m_button = button, m_page = page, m_default = i == 0 });
            }
            var controls = s.m_tabHandler.m_tabs[1].m_page;
            var keys = controls.gameObject.AddComponent<KeyboardMouseSettings>();
            var row = GuiBuild.Rect("Key_Jump", controls, 0, 250, 600, 40);
            GuiBuild.Text("Label", row, "Jump", -150, 0, 250, 40);
            GuiBuild.Button("Button", row, "Space", 150, 0, 200, 36);
            keys.m_keys.Add(new KeyboardMouseSettings.KeySetting { m_keyName = "Jump", m_keyTransform = row });
            keys.m_mouseSensitivityText = GuiBuild.Text("Sensitivity", controls, "1.0", 0, 190, 200, 30);
            s.m_backButton = GuiBuild.Button("Back", root, "Back", -100, -450, 160, 40);
            s.m_okButton = GuiBuild.Button("Ok", root, "OK", 100, -450, 160, 40);
            s.m_backButton.onClick.AddListener(s.OnBack);
            s.m_okButton.onClick.AddListener(s.OnOk);
            s.InitializeTabs();
            return s;
        }

        public void BlockNavigation(bool block) => m_navigationBlocked = block;

        List<ISettingsTab> Tabs() => m_tabHandler.m_tabs.Select(t => t.m_page.GetComponent<ISettingsTab>()).Where(t => t != null).ToList();

        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeTabs()
        {
            m_tabHandler.Init();
            foreach (var tab in Tabs()) tab.Initialize();
            m_tabHandler.SetActiveTab(m_tabHandler.m_tabs.FindIndex(t => t.m_default));
        }

        public void OnBack()
        {
            foreach (var tab in Tabs()) tab.OnBack();
            Close();
        }

        public void OnOk()
        {
            var tabs = Tabs();
            int left = tabs.Count + 1;
            void Done() { if (--left == 0) Close(); }
            foreach (var tab in tabs) tab.OnOkAsync(Done);
            Done();
        }

        public void Close()
        {
            foreach (var tab in Tabs()) tab.Terminate();
            Destroy(gameObject);
            instance = null;
        }
    }
}

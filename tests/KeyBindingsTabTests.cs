/*
 * Drives the Key Bindings settings tab through its UI, checking layout, conflict colouring,
 * keyboard and controller capture, reset, and button naming. Open rebuilds the settings screen and
 * selects the last tab, and Cell and Text find a row by its binding label, where column 0 is the
 * keyboard cell and column 1 the controller cell. Every test changes shared config entries or
 * chords, so it saves them first and restores them and closes the settings screen in a finally
 * block. The static constructor adds one KeyCode binding before any tab is built, so it appears in
 * every tab these tests open.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using FenreNix.EquipmentSlots;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.UI;
using Valheim.SettingsGui;
using Xunit;
using GB = FenreNix.KeyBindings.GamepadButton;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class KeyBindingsTabTests
    {
        /// <summary>
        /// Row labels double as the names of row objects under the tab content.
        /// </summary>
        const string Eat1 = "Eat food from food bag slot 1", Eat2 = "Eat food from food bag slot 2", Eat3 = "Eat food from food bag slot 3";
        const string Stack = "Quick stack into nearby chests", Lock = "Lock or unlock an item (click it)";
        /// <summary>
        /// The colour the tab gives a label or cell whose binding conflicts with another.
        /// </summary>
        static readonly Color Red = new Color(1f, 0.38f, 0.32f);

        static readonly ConfigEntry<KeyCode> CodeEntry;
        static readonly KeyBinding CodeBinding;

        // Registered once, before the first tab is built.
        static KeyBindingsTabTests()
        {
            // A throwaway config file in a new temp directory, so the test entry never touches the
            // game's own config.
            CodeEntry = new ConfigFile(Path.Combine(Directory.CreateTempSubdirectory("kbtab").FullName, "test.cfg"), false).Bind("Keys", "Code", KeyCode.H, "");
            CodeBinding = KeyBindings.KeyBindings.Register("test.keybindings.tab", "Test Tab", CodeEntry, "Test key code");
        }

        public KeyBindingsTabTests() => World.Fresh();
        Settings settings;
        Transform content;

        /// <summary>
        /// Searches every mod section by label; Single throws if no binding or more than one has
        /// that label.
        /// </summary>
        static KeyBinding Binding(string label) => Registry.Snapshot().SelectMany(s => s.Bindings).Single(b => b.Label == label);

        Settings Open()
        {
            // Closes any screen left open and lets a frame pass, so the old screen is gone before
            // a new one is created.
            Settings.instance?.Close();
            GameHost.Frames(1);
            settings = Settings.Create();
            // The Key Bindings tab is added last, after the game's own tabs.
            var tab = settings.m_tabHandler.m_tabs.Last();
            tab.m_button.onClick.Invoke();
            content = tab.m_page.Find("Scroll/Viewport/Content");
            return settings;
        }

        /// <summary>
        /// Includes inactive buttons, so a column index stays stable even when a cell is hidden.
        /// </summary>
        Button Cell(string row, int column) => content.Find(row).GetComponentsInChildren<Button>(true)[column];

        string Text(string row, int column) => Cell(row, column).GetComponentInChildren<TMP_Text>(true).text;

        /// <summary>
        /// The overlay sits three levels above Content (Viewport, Scroll, page) and is shown while
        /// a capture is waiting for input.
        /// </summary>
        GameObject Overlay => content.parent.parent.parent.Find("CaptureOverlay").gameObject;

        static void Hold(params KeyCode[] keys)
        {
            // Every capture in these tests lets 15 frames pass after it opens before any input is
            // pressed.
            GameHost.Frames(15);
            GameHost.Press(keys);
        }

        [Fact]
        public void TabListsBindingsPerModAndColoursConflicts()
        {
            var eat2 = EquipmentSlotsPlugin.EatKeys[1].Value;
            GB[] stackPad = Binding(Stack).GamepadButtons.ToArray(), lockPad = Binding(Lock).GamepadButtons.ToArray();
            try
            {
                // Eat slot 1 already defaults to Z (see the reset test), so setting slot 2 to Z
                // makes the two conflict; Stack and Lock are given the same chord to conflict on
                // the controller.
                EquipmentSlotsPlugin.EatKeys[1].Value = new KeyboardShortcut(KeyCode.Z);
                Binding(Stack).SetGamepadChord(new[] { GB.LeftShoulder, GB.ButtonSouth });
                Binding(Lock).SetGamepadChord(new[] { GB.LeftShoulder, GB.ButtonSouth });
                var s = Open();
                Assert.Equal(4, s.m_tabHandler.m_tabs.Count);
                // Adding the tab moves the tab-switch key hint onto the new tab's button and hides
                // the hint on the third tab.
                var button = s.m_tabHandler.m_tabs[3].m_button.transform;
                Assert.Equal("Key Bindings", button.Find("Label").GetComponent<TMP_Text>().text);
                Assert.Same(button.Find("KeyHint").gameObject, s.m_tabKeyHints[1]);
                Assert.False(s.m_tabHandler.m_tabs[2].m_button.transform.Find("KeyHint").gameObject.activeSelf);

                // Mod headings are the rows with a Reset button; they must come out in
                // case-insensitive order, and each mod's heading precedes its bindings.
                var headings = content.Cast<Transform>().Where(t => t.Find("Reset") != null).Select(t => t.name).ToList();
                Assert.Equal(headings.OrderBy(h => h, System.StringComparer.OrdinalIgnoreCase), headings);
                Assert.True(headings.IndexOf("Nathans Equipment Slots") < headings.IndexOf("Nathans Quick Stack"));
                Assert.True(content.Find("Nathans Quick Stack").GetSiblingIndex() < content.Find(Stack).GetSiblingIndex());
                // "-" marks a binding with no controller chord.
                Assert.Equal(new[] { "Z", "-" }, new[] { Text(Eat1, 0), Text(Eat1, 1) });
                Assert.Equal(new[] { "Ctrl + G", "LB + A" }, new[] { Text(Stack, 0), Text(Stack, 1) });

                Color Label(string row) => content.Find(row).GetComponentInChildren<TMP_Text>().color;
                Assert.Equal(Red, Label(Eat1));
                Assert.Equal(Red, Label(Eat2));
                Assert.NotEqual(Red, Label(Eat3));
                Assert.Equal(Red, Label(Stack));
                // Only the conflicting part turns red: the whole Stack label and Lock's controller
                // cell, but not Stack's keyboard cell, whose Ctrl + G clashes with nothing.
                Assert.NotEqual(Red, Cell(Stack, 0).GetComponentInChildren<TMP_Text>().color);
                Assert.Equal(Red, Cell(Lock, 1).GetComponentInChildren<TMP_Text>().color);
            }
            finally
            {
                EquipmentSlotsPlugin.EatKeys[1].Value = eat2;
                Binding(Stack).SetGamepadChord(stackPad);
                Binding(Lock).SetGamepadChord(lockPad);
                Settings.instance?.Close();
            }
        }

        [Fact]
        public void NoTabWhileDisabled()
        {
            KeyBindingsPlugin.Enabled.Value = false;
            try
            {
                Assert.Equal(3, Settings.Create().m_tabHandler.m_tabs.Count);
            }
            finally
            {
                KeyBindingsPlugin.Enabled.Value = true;
                Settings.instance?.Close();
            }
        }

        [Fact]
        public void KeyboardCaptureSetsKeysWithModifiersAndEscCancels()
        {
            var eat = EquipmentSlotsPlugin.EatKeys[0];
            var before = eat.Value;
            try
            {
                var s = Open();
                Cell(Eat1, 0).onClick.Invoke();
                Assert.True(Overlay.activeSelf);
                // Navigation is blocked while capturing, so keys pressed for the binding do not
                // also move through the settings screen.
                Assert.True(s.m_navigationBlocked);
                Hold(KeyCode.LeftControl, KeyCode.K);
                // The held Ctrl becomes the modifier and K the main key.
                Assert.Equal(new KeyboardShortcut(KeyCode.K, KeyCode.LeftControl), eat.Value);
                Assert.Equal("Ctrl + K", Text(Eat1, 0));
                Assert.False(Overlay.activeSelf);

                Cell(Eat1, 0).onClick.Invoke();
                // A modifier pressed alone is stored as the main key.
                Hold(KeyCode.LeftShift);
                Assert.Equal(new KeyboardShortcut(KeyCode.LeftShift), eat.Value);

                Cell(Eat1, 0).onClick.Invoke();
                Hold(KeyCode.LeftAlt, KeyCode.Mouse0);
                Assert.Equal("Alt + Left Mouse", Text(Eat1, 0));

                Cell(Eat1, 0).onClick.Invoke();
                GameHost.Frames(15);
                // Escape cancels the capture: the overlay closes at once, but navigation stays
                // blocked through the next frame and only clears one frame later, and the previous
                // value is kept.
                Input.SetKey(KeyCode.Escape, true);
                GameHost.Frames(1);
                Input.SetKey(KeyCode.Escape, false);
                Assert.False(Overlay.activeSelf);
                Assert.True(s.m_navigationBlocked);
                GameHost.Frames(1);
                Assert.False(s.m_navigationBlocked);
                Assert.Equal(new KeyboardShortcut(KeyCode.Mouse0, KeyCode.LeftAlt), eat.Value);

                Cell(CodeBinding.Label, 0).onClick.Invoke();
                // A KeyCode entry holds one key, so Ctrl is dropped and only J is stored.
                Hold(KeyCode.LeftControl, KeyCode.J);
                Assert.Equal(KeyCode.J, CodeEntry.Value);
                Assert.Equal("J", Text(CodeBinding.Label, 0));
            }
            finally
            {
                eat.Value = before;
                CodeEntry.Value = KeyCode.H;
                Settings.instance?.Close();
            }
        }

        [Fact]
        public void ControllerCaptureSetsTheChordIgnoringHeldButtonsAndRightClickClears()
        {
            var binding = Binding(Stack);
            var chord = binding.GamepadButtons.ToArray();
            var pad = Gamepad.current = new Gamepad();
            try
            {
                Open();
                // South is already held when capture opens, so it is ignored until released and
                // pressed again.
                pad.buttonSouth.SetPressed(true);
                Cell(Stack, 1).onClick.Invoke();
                GameHost.Frames(15);
                pad.leftShoulder.SetPressed(true);
                pad.rightTrigger.SetPressed(true);
                GameHost.Frames(1);
                pad.buttonSouth.SetPressed(false);
                GameHost.Frames(1);
                Assert.True(Overlay.activeSelf);
                pad.buttonSouth.SetPressed(true);
                GameHost.Frames(1);
                pad.buttonSouth.SetPressed(false);
                pad.leftShoulder.SetPressed(false);
                GameHost.Frames(1);
                // The capture does not finish while any button of the chord is still held; it ends
                // on the release of the last one.
                Assert.True(Overlay.activeSelf);
                pad.rightTrigger.SetPressed(false);
                GameHost.Frames(1);
                Assert.False(Overlay.activeSelf);
                // The chord lists buttons in the order they were pressed, with the re-pressed
                // South last.
                Assert.Equal(new[] { GB.LeftShoulder, GB.RightTrigger, GB.ButtonSouth }, binding.GamepadButtons);
                Assert.Equal("LB + RT + A", Text(Stack, 1));

                // Right-click on the controller cell clears the chord rather than starting a
                // capture.
                foreach (var handler in Cell(Stack, 1).GetComponents<IPointerClickHandler>())
                    handler.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right });
                Assert.Empty(binding.GamepadButtons);
                Assert.Equal("-", Text(Stack, 1));

                Gamepad.current = null;
                Cell(Stack, 1).onClick.Invoke();
                // With no gamepad the overlay shows a message instead of capturing, and Escape
                // still dismisses it.
                Assert.Contains("No controller found", Overlay.GetComponentInChildren<TMP_Text>(true).text);
                Hold(KeyCode.Escape);
                Assert.False(Overlay.activeSelf);
            }
            finally
            {
                Gamepad.current = null;
                binding.SetGamepadChord(chord);
                Settings.instance?.Close();
            }
        }

        [Fact]
        public void ResetRestoresOneModBackRestoresAllAndOkOrCloseEnds()
        {
            var eat = EquipmentSlotsPlugin.EatKeys[0];
            var stack = QuickStackPlugin.StackKey;
            var eatBinding = Binding(Eat1);
            var eatPad = eatBinding.GamepadButtons.ToArray();
            var (eatKey, stackKey) = (eat.Value, stack.Value);
            var heard = default(KeyboardShortcut);
            // Records the value seen by Changed, to show that Back fires the event when it
            // restores the binding.
            System.Action listen = () => heard = eat.Value;
            eatBinding.Changed += listen;
            try
            {
                eat.Value = new KeyboardShortcut(KeyCode.P);
                eatBinding.SetGamepadChord(new[] { GB.Start });
                stack.Value = new KeyboardShortcut(KeyCode.H);
                var s = Open();
                // Reset restores only the Equipment Slots bindings to their defaults; the Quick
                // Stack key set earlier keeps H.
                content.Find("Nathans Equipment Slots/Reset").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(new KeyboardShortcut(KeyCode.Z), eat.Value);
                Assert.Equal(eatBinding.DefaultGamepadButtons, eatBinding.GamepadButtons);
                Assert.Equal(new[] { "Z", "-" }, new[] { Text(Eat1, 0), Text(Eat1, 1) });
                Assert.Equal(new KeyboardShortcut(KeyCode.H), stack.Value);

                // A change made after the screen opened; Back must undo it as well.
                stack.Value = new KeyboardShortcut(KeyCode.U);
                // Back closes the screen and restores every binding to its value when the screen
                // opened: eat goes back to P, its chord to Start, and stack to H.
                s.m_backButton.onClick.Invoke();
                Assert.Null(Settings.instance);
                Assert.Equal(new KeyboardShortcut(KeyCode.P), eat.Value);
                Assert.Equal(new KeyboardShortcut(KeyCode.P), heard);
                Assert.Equal(new[] { GB.Start }, eatBinding.GamepadButtons);
                Assert.Equal(new KeyboardShortcut(KeyCode.H), stack.Value);

                Open().m_okButton.onClick.Invoke();
                Assert.Null(Settings.instance);

                s = Open();
                Cell(Eat1, 0).onClick.Invoke();
                Assert.True(s.m_navigationBlocked);
                // Closing mid-capture also releases the navigation block.
                s.Close();
                Assert.False(s.m_navigationBlocked);
            }
            finally
            {
                eatBinding.Changed -= listen;
                eat.Value = eatKey;
                stack.Value = stackKey;
                eatBinding.SetGamepadChord(eatPad);
                Settings.instance?.Close();
            }
        }

        [Fact]
        public void ButtonNamesFollowLayoutThenGameTypeThenDevice()
        {
            var binding = Binding(Stack);
            var chord = binding.GamepadButtons.ToArray();
            // Saved so the finally block can put the game's gamepad type back.
            var type = ZInput.instance.m_definition.m_gamepadType;
            try
            {
                binding.SetGamepadChord(new[] { GB.ButtonSouth, GB.LeftShoulder, GB.LeftTrigger });
                // A DualShock device alone picks PlayStation names.
                Gamepad.current = new DualShockGamepad();
                Open();
                Assert.Equal("Cross + L1 + L2", Text(Stack, 1));
                // The game's gamepad type takes precedence over the device, and the layout setting
                // takes precedence over both.
                ZInput.instance.m_definition.m_gamepadType = GamepadType.SwitchPro;
                Open();
                Assert.Equal("B + L + ZL", Text(Stack, 1));
                KeyBindingsPlugin.ControllerLayout.Value = "Xbox";
                Open();
                Assert.Equal("A + LB + LT", Text(Stack, 1));
            }
            finally
            {
                KeyBindingsPlugin.ControllerLayout.Value = "Auto";
                ZInput.instance.m_definition.m_gamepadType = type;
                Gamepad.current = null;
                binding.SetGamepadChord(chord);
                Settings.instance?.Close();
            }
        }
    }
}

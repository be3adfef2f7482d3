/*
 * Tests the KeyBindings registration API and its config, as well as how the Equipment Slots and
 * Quick Stack bridges use it. Bindings wrap an existing keyboard config entry plus a controller
 * chord stored in the Key Bindings mod's own config under the key guid.section.key in a Controller
 * section. The tests check press, down and up for both inputs, argument checks, duplicate
 * registration, chord parsing and persistence, the Quick Stack chord acting in game, and the
 * bridges' fallback to reading their own entry when registration fails or the mod is absent.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using FenreNix.EquipmentSlots;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using EsBridge = FenreNix.EquipmentSlots.KeyBindingsBridge;
using QsBridge = FenreNix.QuickStack.KeyBindingsBridge;
using Api = FenreNix.KeyBindings.KeyBindings;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class KeyBindingsTests
    {
        const string Guid = "test.keys", Name = "Test Keys";
        /// <summary>
        /// A temp config file that holds the keyboard entries these tests register.
        /// </summary>
        static readonly ConfigFile Keys = new ConfigFile(Path.Combine(Directory.CreateTempSubdirectory("kbtest").FullName, "test.keys.cfg"), false);
        static readonly PluginInfo Info = NewInfo();
        readonly Player player = World.Fresh();

        static PluginInfo NewInfo()
        {
            var info = new PluginInfo();
            // Metadata has no public setter, so it is set by reflection to give a PluginInfo with
            // this guid and name.
            typeof(PluginInfo).GetProperty(nameof(PluginInfo.Metadata)).SetValue(info, new BepInPlugin(Guid, Name, "1.0.0"));
            return info;
        }

        /// <summary>
        /// Reads the Key Bindings config from disk, which is where saved chords end up.
        /// </summary>
        static string KbFile => File.ReadAllText(Registry.Config.ConfigFilePath);

        [Fact]
        public void LoadBindsConfigAndTiesEarlierBindingsToItsFile()
        {
            var plugin = Chainloader.PluginInfos[KeyBindingsPlugin.PluginGuid].Instance;
            Assert.True(KeyBindingsPlugin.Enabled.Value);
            Assert.Equal("Auto", KeyBindingsPlugin.ControllerLayout.Value);
            Assert.Same(plugin.Config, Registry.Config);
            Assert.True(Harmony.HasAnyPatches(KeyBindingsPlugin.PluginGuid));
            var cfg = Registry.Config;
            // Clearing Registry.Config stands in for a mod registering before the Key Bindings mod
            // has loaded.
            typeof(Registry).GetProperty(nameof(Registry.Config)).SetValue(null, null);
            try
            {
                var early = Api.Register(Guid, Name, Keys.Bind("Keys", "Early", KeyCode.K), "Early", GamepadButton.LeftShoulder);
                Assert.Equal(new[] { GamepadButton.LeftShoulder }, early.GamepadButtons);
                early.SetGamepadChord(new[] { GamepadButton.DPadLeft });
                // Before Registry.Initialize the chord exists only in memory and nothing is
                // written to the file.
                Assert.DoesNotContain("Early", File.ReadAllText(cfg.ConfigFilePath));
            }
            finally { Registry.Initialize(cfg); }
            Assert.Contains("test.keys.Keys.Early = DPadLeft", KbFile);
        }

        [Fact]
        public void BindingsAnswerForTheKeyboardEntryAndTheControllerChordInAnyOrder()
        {
            var shortcut = Api.Register(Info, Keys.Bind("Keys", "Shortcut", new KeyboardShortcut(KeyCode.H, KeyCode.LeftControl)), "Shortcut", "LeftTrigger+RightTrigger");
            var code = Api.Register(Info, Keys.Bind("Keys", "Code", KeyCode.J), "Code", "ButtonNorth");
            Input.SetKey(KeyCode.H, true);
            // H alone does not trigger the Ctrl + H shortcut.
            Assert.False(shortcut.IsDown() || shortcut.IsPressed());
            Input.SetKey(KeyCode.LeftControl, true);
            Input.SetKey(KeyCode.J, true);
            Assert.True(shortcut.IsDown() && shortcut.IsPressed() && code.IsDown() && code.IsPressed());
            GameHost.Frames(1);
            // IsDown is true only in the frame the input becomes complete, while IsPressed holds
            // for as long as it stays held.
            Assert.False(shortcut.IsDown() || code.IsDown());
            Assert.True(shortcut.IsPressed() && code.IsPressed());
            Input.SetKey(KeyCode.H, false);
            Input.SetKey(KeyCode.J, false);
            // Releasing a non-modifier key reports IsUp in that frame.
            Assert.True(shortcut.IsUp() && code.IsUp());
            Input.SetKey(KeyCode.LeftControl, false);
            GameHost.Frames(1);

            var pad = Gamepad.current = new Gamepad();
            pad.rightTrigger.SetPressed(true);
            // Only one trigger of the chord is held, so nothing fires; the chord completes a frame
            // later when the other trigger is pressed, so order does not matter.
            Assert.False(shortcut.IsDown() || shortcut.IsPressed());
            GameHost.Frames(1);
            pad.leftTrigger.SetPressed(true);
            pad.buttonNorth.SetPressed(true);
            Assert.True(shortcut.IsDown() && shortcut.IsPressed() && code.IsDown());
            GameHost.Frames(1);
            Assert.False(shortcut.IsDown() || shortcut.IsUp());
            Assert.True(shortcut.IsPressed());
            pad.rightTrigger.SetPressed(false);
            // Releasing any chord button ends the chord; releasing the remaining one later does
            // not report IsUp a second time.
            Assert.True(shortcut.IsUp());
            Assert.False(shortcut.IsPressed());
            GameHost.Frames(1);
            pad.leftTrigger.SetPressed(false);
            Assert.False(shortcut.IsUp());
            pad.buttonNorth.SetPressed(false);
            Assert.True(code.IsUp());
        }

        [Fact]
        public void RegisterRejectsMissingArguments()
        {
            var shortcut = Keys.Bind("Keys", "Unused", new KeyboardShortcut(KeyCode.U));
            var code = Keys.Bind("Keys", "UnusedCode", KeyCode.U);
            Assert.Equal("plugin", Assert.Throws<ArgumentNullException>(() => Api.Register((PluginInfo)null, shortcut, "x")).ParamName);
            Assert.Equal("plugin", Assert.Throws<ArgumentNullException>(() => Api.Register((PluginInfo)null, code, "x")).ParamName);
            Assert.Equal("plugin", Assert.Throws<ArgumentNullException>(() => Api.Register((PluginInfo)null, shortcut, "x", "A")).ParamName);
            Assert.Equal("plugin", Assert.Throws<ArgumentNullException>(() => Api.Register((PluginInfo)null, code, "x", "A")).ParamName);
            Assert.Equal("shortcut", Assert.Throws<ArgumentNullException>(() => Api.Register(Info, (ConfigEntry<KeyboardShortcut>)null, "x")).ParamName);
            Assert.Equal("key", Assert.Throws<ArgumentNullException>(() => Api.Register(Info, (ConfigEntry<KeyCode>)null, "x")).ParamName);
            Assert.Equal("shortcut", Assert.Throws<ArgumentNullException>(() => Api.Register(Info, (ConfigEntry<KeyboardShortcut>)null, "x", "A")).ParamName);
            Assert.Equal("key", Assert.Throws<ArgumentNullException>(() => Api.Register(Info, (ConfigEntry<KeyCode>)null, "x", "A")).ParamName);
            // A blank guid and an empty label are rejected as ArgumentException, and none of these
            // failed calls leave a binding behind.
            Assert.Equal("modGuid", Assert.Throws<ArgumentException>(() => Api.Register(" ", Name, shortcut, "x")).ParamName);
            Assert.Equal("label", Assert.Throws<ArgumentException>(() => Api.Register(Guid, Name, code, "")).ParamName);
            Assert.DoesNotContain(Registry.Snapshot().SelectMany(s => s.Bindings), b => b.Source.Entry == shortcut || b.Source.Entry == code);
        }

        [Fact]
        public void SameEntryTwiceGivesTheFirstBinding()
        {
            var shortcut = Keys.Bind("Keys", "Twice", new KeyboardShortcut(KeyCode.T));
            var code = Keys.Bind("Keys", "TwiceCode", KeyCode.Y);
            var first = Api.Register(Guid, Name, shortcut, "Twice", GamepadButton.ButtonSouth);
            var again = Api.Register(Info, shortcut, "Again", GamepadButton.ButtonEast);
            // A second registration of the same entry returns the first binding and keeps its
            // label and chord, ignoring the new ones.
            Assert.Same(first, again);
            Assert.Equal("Twice", again.Label);
            Assert.Equal(new[] { GamepadButton.ButtonSouth }, again.GamepadButtons);
            var firstCode = Api.Register(Guid, Name, code, "TwiceCode");
            Assert.Same(firstCode, Api.Register(Info, code, "Again", GamepadButton.ButtonEast));
            Assert.Empty(firstCode.GamepadButtons);
            // A binding registered with no default chord is saved as None.
            Assert.Contains("test.keys.Keys.TwiceCode = None", KbFile);
        }

        [Fact]
        public void ChordTextIsParsedFromTheConfigFileAndSurvivesARestart()
        {
            var shortcut = Keys.Bind("Keys", "Chord", new KeyboardShortcut(KeyCode.None));
            // Commas and plus signs both separate buttons, names match in any case, repeats and
            // unknown names are dropped, and first-seen order is kept.
            var binding = Api.Register(Info, shortcut, "Chord", "RightShoulder, ButtonWest+rightshoulder+Bogus");
            Assert.Equal(new[] { GamepadButton.RightShoulder, GamepadButton.ButtonWest }, binding.GamepadButtons);
            var entry = Registry.Config.Bind("Controller", "test.keys.Keys.Chord", "");
            Assert.Equal("RightShoulder+ButtonWest", entry.Value);
            // Editing the config entry updates the binding live: repeats are dropped again, and
            // None clears the chord.
            entry.Value = "DPadUp+DPadDown+DPadUp+DPadLeft+DPadRight";
            Assert.Equal(new[] { GamepadButton.DPadUp, GamepadButton.DPadDown, GamepadButton.DPadLeft }, binding.GamepadButtons);
            entry.Value = "None";
            Assert.Empty(binding.GamepadButtons);
            binding.SetGamepadChord(new[] { GamepadButton.Start, GamepadButton.Select });
            Assert.Contains("[Controller]", KbFile);

            // A new binding with no default, bound to a fresh ConfigFile on the same path, reads
            // back the saved chord as a restart would.
            var restarted = new KeyBinding(Guid, Name, "Chord", new ShortcutSource(shortcut), ChordText.None);
            restarted.BindConfig(new ConfigFile(Registry.Config.ConfigFilePath, false));
            Assert.Equal(new[] { GamepadButton.Start, GamepadButton.Select }, restarted.GamepadButtons);
        }

        [Fact]
        public void OtherModsHotkeysRegisterAndAChordTriggersTheQuickStack()
        {
            Assert.All(EquipmentSlotsPlugin.EatBindings.Concat(EquipmentSlotsPlugin.ArrowBindings), b => Assert.True(b.Registered));
            Assert.True(QuickStackPlugin.StackBinding.Registered && QuickStackPlugin.LockBinding.Registered);
            var sections = Registry.Snapshot();
            // Equipment Slots registers six bindings.
            Assert.Equal(6, sections.Single(s => s.Guid == EquipmentSlotsPlugin.PluginGuid).Bindings.Count);
            var stack = sections.Single(s => s.Guid == QuickStackPlugin.PluginGuid).Bindings.Single(b => b.Source.Entry == QuickStackPlugin.StackKey);
            Assert.Equal("Nathans Quick Stack", stack.ModName);
            var chest = GameObject.Find("piece_chest_wood").GetComponent<Container>().GetInventory();
            try
            {
                stack.SetGamepadChord(new[] { GamepadButton.Select, GamepadButton.DPadDown });
                chest.AddItem("Stone", 1);
                World.Give("Stone", 5);
                var pad = Gamepad.current = new Gamepad();
                // Select alone does nothing; once DPadDown completes the chord, Quick Stack moves
                // all five stones into the chest that already holds a stone, giving 6.
                pad.selectButton.SetPressed(true);
                GameHost.Frames(1);
                Assert.Equal(1, chest.GetAllItems().Sum(i => i.m_stack));
                pad.dpad.down.SetPressed(true);
                GameHost.Frames(1);
                Assert.Equal(6, chest.GetAllItems().Sum(i => i.m_stack));
                Assert.Empty(player.GetInventory().GetAllItems());
            }
            finally
            {
                // The chest is emptied so later tests see it as it was.
                stack.SetGamepadChord(ChordText.None);
                chest.m_inventory.Clear();
            }
        }

        [Fact]
        public void HotkeysReadTheirOwnEntryWithoutKeyBindingsOrWhenRegistrationFails()
        {
            var qs = Chainloader.PluginInfos[QuickStackPlugin.PluginGuid].Instance;
            var es = Chainloader.PluginInfos[EquipmentSlotsPlugin.PluginGuid].Instance;
            var shortcut = Keys.Bind("Keys", "Own", new KeyboardShortcut(KeyCode.O, KeyCode.LeftShift));
            var code = Keys.Bind("Keys", "OwnCode", KeyCode.P);
            // Counted before the failed registrations, to show that the warnings do not leave an
            // extra log source behind.
            var sources = BepInEx.Logging.Logger.Sources.Count;
            var console = Console.Out;
            var log = new StringWriter();
            // The warnings go to console output, so it is captured here to check their text.
            Console.SetOut(log);
            QsBridge failedQs;
            EsBridge failedEs;
            try
            {
                failedQs = QsBridge.Register(qs, shortcut, " ");
                failedEs = EsBridge.Register(es, code, null);
            }
            finally { Console.SetOut(console); }
            Assert.Contains("[Warning:Nathans Quick Stack] Could not register ' ' with the Key Bindings mod", log.ToString());
            Assert.Contains("[Warning:Nathans Equipment Slots] Could not register '' with the Key Bindings mod", log.ToString());
            Assert.Equal(sources, BepInEx.Logging.Logger.Sources.Count);

            var kb = Chainloader.PluginInfos[KeyBindingsPlugin.PluginGuid];
            // Removing the Key Bindings plugin from the loaded plugins makes the bridges skip
            // registration altogether.
            Chainloader.PluginInfos.Remove(KeyBindingsPlugin.PluginGuid);
            QsBridge ownQs;
            EsBridge ownEs;
            try
            {
                ownQs = QsBridge.Register(qs, shortcut, "Own");
                ownEs = EsBridge.Register(es, code, "OwnCode");
            }
            finally { Chainloader.PluginInfos[KeyBindingsPlugin.PluginGuid] = kb; }
            Assert.DoesNotContain(Registry.Snapshot().SelectMany(s => s.Bindings), b => b.Source.Entry == shortcut || b.Source.Entry == code);

            // Failed and skipped bridges are unregistered, yet they still read their own entries:
            // Shift + O for Quick Stack and P for Equipment Slots.
            Assert.False(failedQs.Registered || failedEs.Registered || ownQs.Registered || ownEs.Registered);
            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.O, true);
            Input.SetKey(KeyCode.P, true);
            Assert.True(failedQs.IsDown() && ownQs.IsDown() && failedEs.IsDown() && ownEs.IsDown());
            GameHost.Frames(1);
            Assert.True(failedQs.IsPressed() && ownQs.IsPressed() && failedEs.IsPressed() && ownEs.IsPressed());
            Input.SetKey(KeyCode.O, false);
            Input.SetKey(KeyCode.P, false);
            Assert.True(failedQs.IsUp() && ownQs.IsUp() && failedEs.IsUp() && ownEs.IsUp());
        }
    }
}

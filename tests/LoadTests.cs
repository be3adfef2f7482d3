/*
 * Checks that, after a world reset, the chainloader has built an instance for Jotunn and for each
 * of the four plugins, and that each plugin has written its config file with one known default
 * entry.
 */
using System.IO;
using BepInEx.Bootstrap;
using FenreNix.EquipmentSlots;
using FenreNix.Hauling;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using Xunit;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class LoadTests
    {
        [Fact]
        public void TheChainloaderRunsEachPluginsAwake()
        {
            World.Fresh();
            // Indexing PluginInfos by GUID throws if a plugin was never registered, so a missing
            // plugin fails here before NotNull runs.
            foreach (var guid in new[] { Jotunn.Main.ModGuid, HaulingPlugin.PluginGuid, KeyBindingsPlugin.PluginGuid,
                         EquipmentSlotsPlugin.PluginGuid, QuickStackPlugin.PluginGuid })
                Assert.NotNull(Chainloader.PluginInfos[guid].Instance);
            Assert.Contains("WeightThreshold = 0.85", File.ReadAllText(HaulingPlugin.WeightThreshold.ConfigFile.ConfigFilePath));
            Assert.Contains("ControllerLayout = Auto", File.ReadAllText(KeyBindingsPlugin.ControllerLayout.ConfigFile.ConfigFilePath));
            // The EatFoodSlot1 key is looked up in the file behind the Enabled entry, so both
            // entries must share one config file.
            Assert.Contains("EatFoodSlot1 = Z", File.ReadAllText(EquipmentSlotsPlugin.Enabled.ConfigFile.ConfigFilePath));
            Assert.Contains("StackKey = G + LeftControl", File.ReadAllText(QuickStackPlugin.StackKey.ConfigFile.ConfigFilePath));
        }
    }
}

/*
 * Loads the plugin. It binds its two settings in the plugin's config file, then passes that file
 * to the registry so bindings registered before this point get their controller entries, and
 * finally applies every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace FenreNix.KeyBindings;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class KeyBindingsPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "sylelix.qol.keybindings";
    public const string PluginName = "Nathans Key Bindings";
    public const string PluginVersion = "0.2.2";

    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<string> ControllerLayout;

    void Awake()
    {
        Log = Logger;
        Enabled = Config.Bind("General", "Enabled", true,
            "Shows the Key Bindings tab in the game settings. Mods can still register their keys when it is off.");
        // The controller labels read this value. "Auto" matches none of the fixed layout names
        // there, so detection falls through to the game's reported controller and then to the
        // device Unity sees.
        ControllerLayout = Config.Bind("General", "ControllerLayout", "Auto", new ConfigDescription(
            "Button names shown for the controller. Auto uses the controller type the game detects; " +
            "set it by hand if Steam Input makes your controller look like an Xbox controller.",
            new AcceptableValueList<string>("Auto", "Xbox", "PlayStation", "Nintendo")));
        // Bindings that other mods registered before this Awake wait in the registry. This call
        // binds them, so it must come after Config is available.
        Registry.Initialize(Config);
        new Harmony(PluginGuid).PatchAll();
        Log.LogInfo($"{PluginName} {PluginVersion} loaded (API version {KeyBindings.ApiVersion})");
    }
}

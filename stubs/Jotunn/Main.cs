// Stand-in for the library's plugin and its ObjectDB hook (Jotunn mod library), written for the mods in this repo: the hard dependency they name, firing OnVanillaPrefabsAvailable.
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        void Awake()
        {
            new Harmony(ModGuid).Patch(AccessTools.Method(typeof(ObjectDB), "Awake"),
                postfix: new HarmonyMethod(typeof(Main), nameof(ObjectDBAwake)));
        }

        static void ObjectDBAwake(ObjectDB __instance)
        {
            PrefabManager.InvokeVanillaPrefabsAvailable();
            ItemManager.Instance.RegisterAll(__instance);
        }
    }
}

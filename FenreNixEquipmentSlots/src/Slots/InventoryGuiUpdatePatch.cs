/*
 * After each inventory GUI update, calls Update on every panel in Panels.All, passing the same GUI
 * instance.
 */
using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    internal static class InventoryGuiUpdatePatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            foreach (var panel in Panels.All)
            {
                panel.Update(__instance);
            }
        }
    }
}

using HarmonyLib;

namespace FenreNix.EquipmentSlots.Slots
{
    /// <summary>
    /// While an arrow hotkey is held, the game must not also use a hotbar item.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
    internal static class ArrowHotkeyPatch
    {
        private static bool Prefix()
        {
            // Uses IsPressed, not IsDown, so the whole time the key is held is blocked.
            foreach (var binding in EquipmentSlotsPlugin.ArrowBindings)
            {
                if (binding.IsPressed())
                {
                    return false;
                }
            }
            return true;
        }
    }
}

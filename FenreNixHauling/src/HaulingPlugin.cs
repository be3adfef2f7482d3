/*
 * Adds a Hauling skill that the local player trains by moving or jumping while carrying a heavy
 * share of their max carry weight, and that raises that max in return. Awake binds the settings,
 * registers the skill through Jotunn and only then applies the Harmony patches, because every
 * patch reads the config entries and HaulingSkill. Player.FixedUpdate and Player.OnJump postfixes
 * award XP scaled by XpMultiplier. A GetMaxCarryWeight postfix adds the level bonus. LoadFraction
 * calls the patched GetMaxCarryWeight, so gaining levels lowers the measured load for the same
 * inventory.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace FenreNix.Hauling
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.None)]
    public class HaulingPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "sylelix.qol.hauling";
        public const string PluginName = "Nathans Hauling";
        public const string PluginVersion = "0.2.0";

        private const string SkillId = "sylelix.qol.hauling.skill";

        internal static ConfigEntry<float> WeightThreshold;
        internal static ConfigEntry<float> XpPerSecond;
        internal static ConfigEntry<float> XpPerJump;
        internal static ConfigEntry<float> CarryWeightPerLevel;
        internal static ConfigEntry<float> RunSneakJumpMultiplier;
        internal static ConfigEntry<float> FullLoadMultiplier;
        internal static ConfigEntry<float> FullLoadThreshold;
        /// <summary>
        /// Set from the registered skill in Awake. It is read by all three patches.
        /// </summary>
        internal static Skills.SkillType HaulingSkill;

        private void Awake()
        {
            WeightThreshold = Config.Bind("Hauling", "WeightThreshold", 0.85f,
                new ConfigDescription("Fraction of max carry weight needed to gain Hauling XP (0.85 = 255/300).",
                    new AcceptableValueRange<float>(0.1f, 1f)));
            XpPerSecond = Config.Bind("Hauling", "XpPerSecondMoving", 0.15f,
                "Skill XP per second of walking/running while above the weight threshold.");
            XpPerJump = Config.Bind("Hauling", "XpPerJump", 0.2f,
                "Skill XP per jump while above the weight threshold.");
            CarryWeightPerLevel = Config.Bind("Hauling", "CarryWeightPerLevel", 1f,
                "Extra max carry weight granted per whole Hauling level.");
            RunSneakJumpMultiplier = Config.Bind("Hauling", "RunSneakJumpXpMultiplier", 2f,
                "XP multiplier while running, sneaking or jumping with a heavy load.");
            FullLoadMultiplier = Config.Bind("Hauling", "FullLoadXpMultiplier", 3f,
                "XP multiplier for all movement while carrying at least FullLoadThreshold of the max carry weight (also when encumbered). Replaces the run/sneak/jump multiplier, they do not stack.");
            FullLoadThreshold = Config.Bind("Hauling", "FullLoadThreshold", 0.99f,
                new ConfigDescription("Fraction of max carry weight that counts as a full load (0.99 = 99%).",
                    new AcceptableValueRange<float>(0.1f, 1f)));

            SkillConfig skill = new SkillConfig
            {
                Identifier = SkillId,
                Name = "Hauling",
                Description = "Carrying heavy loads over long distances.",
                Icon = MakeIcon(),
                IncreaseStep = 1f
            };
            SkillManager.Instance.AddSkill(skill);
            // The UID is read after AddSkill registers the config, and it must be stored before
            // PatchAll below lets any patch run.
            HaulingSkill = skill.UID;

            new Harmony(PluginGuid).PatchAll();
        }

        // Plain brown 64x64 square used as the skill icon.
        private static Sprite MakeIcon()
        {
            Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            Color brown = new Color(0.55f, 0.36f, 0.18f, 1f);
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                    tex.SetPixel(x, y, brown);
            }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        // Load relative to the player's max carry weight.
        private static float LoadFraction(Player player)
        {
            Inventory inv = player.GetInventory();
            float max = player.GetMaxCarryWeight();
            // A null inventory or a non-positive max yields 0, which avoids dividing by zero.
            // Since WeightThreshold is at least 0.1, a result of 0 never earns XP. Overloads give
            // values above 1.
            return (inv != null && max > 0f) ? inv.GetTotalWeight() / max : 0f;
        }

        internal static bool IsHeavilyLoaded(Player player)
        {
            return LoadFraction(player) >= WeightThreshold.Value;
        }

        // Full load takes precedence; run/sneak/jump and full load do not stack.
        internal static float XpMultiplier(Player player, bool jumping)
        {
            // Checked first, so a full load returns FullLoadMultiplier even when running or
            // jumping. For example, 297 of 300 is 0.99 and counts as full. At Hauling level 10
            // with 1 per level, the max becomes 310 and 297/310 ≈ 0.958, so it no longer counts.
            if (LoadFraction(player) >= FullLoadThreshold.Value)
                return FullLoadMultiplier.Value;
            // Movement XP passes jumping as false, so there only running or crouching select this
            // multiplier.
            if (jumping || player.IsRunning() || player.IsCrouching())
                return RunSneakJumpMultiplier.Value;
            return 1f;
        }
    }

    // Grants movement XP while moving on the ground above the weight threshold.
    [HarmonyPatch(typeof(Player), "FixedUpdate")]
    internal static class MovementXpPatch
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player's own simulation earns XP, so other characters' updates are
            // ignored.
            if (__instance != Player.m_localPlayer || __instance.IsDead())
                return;
            if (!__instance.IsOnGround() || __instance.IsSwimming() || __instance.InInterior())
                return;

            Vector3 vel = __instance.GetVelocity();
            // Vertical speed is dropped, so falling or rising does not count as moving.
            vel.y = 0f;
            // Horizontal speed under 1 unit per second counts as standing still.
            if (vel.magnitude < 1f)
                return;

            // This XP gate uses WeightThreshold only. A FullLoadThreshold set lower than it does
            // not grant XP by itself.
            if (!HaulingPlugin.IsHeavilyLoaded(__instance))
                return;

            // This applies a per-second rate once per physics step. With 0.15, a full-load ×3 and
            // a 0.02 s step, each tick gives 0.009, or 0.45 per second.
            float gain = HaulingPlugin.XpPerSecond.Value
                       * HaulingPlugin.XpMultiplier(__instance, false)
                       * Time.fixedDeltaTime;
            __instance.RaiseSkill(HaulingPlugin.HaulingSkill, gain);
        }
    }

    // Grants a chunk of XP per jump while above the weight threshold.
    [HarmonyPatch(typeof(Player), "OnJump")]
    internal static class JumpXpPatch
    {
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
                return;
            if (!HaulingPlugin.IsHeavilyLoaded(__instance))
                return;

            // This is a flat amount per jump, not scaled by time. With 0.2 and ×2 for jumping,
            // each jump gives 0.4, or 0.6 under a full load.
            float gain = HaulingPlugin.XpPerJump.Value
                       * HaulingPlugin.XpMultiplier(__instance, true);
            __instance.RaiseSkill(HaulingPlugin.HaulingSkill, gain);
        }
    }

    // Every whole Hauling level adds CarryWeightPerLevel to max carry weight.
    [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
    internal static class CarryWeightPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            // Only the local player's max is raised. LoadFraction goes through this patch too, so
            // the threshold checks see the bonus.
            if (__instance != Player.m_localPlayer)
                return;

            // Partial levels give nothing. A level of 12.7 floors to 12, so with 1 per level the
            // max rises by 12.
            float hauling = Mathf.Floor(__instance.GetSkillLevel(HaulingPlugin.HaulingSkill));
            __result += hauling * HaulingPlugin.CarryWeightPerLevel.Value;
        }
    }
}

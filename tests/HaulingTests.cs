/*
 * Tests the hauling skill, which gains experience while the local player walks or jumps carrying a
 * load at or above a threshold fraction of their capacity, and which raises carry capacity per
 * whole level. Each test gets a fresh instance and so a fresh world from World.Fresh, builds a
 * load with Carry, then measures skill gained by Walk or Jump as the change in Level. The game
 * collection keeps these tests from running alongside other tests that share the game state.
 */
using System.Linq;
using FenreNix.Hauling;
using Jotunn.Configs;
using UnityEngine;
using Xunit;

namespace FenreNix.Tests
{
    [Collection("Game")]
    public class HaulingTests
    {
        readonly Player player = World.Fresh();

        float Level => player.GetSkillLevel(HaulingPlugin.HaulingSkill);

        /// <summary>
        /// Builds the load from Stone at two units each, plus one DeerHide when the weight is odd;
        /// calls add to what is already carried.
        /// </summary>
        void Carry(float weight)
        {
            World.Give("Stone", (int)(weight / 2f));
            if (weight % 2f > 0f) World.Give("DeerHide", 1);
        }

        // One second of walking: 50 physics steps of 0.02 s.
        float Walk(Player who = null)
        {
            // Returns the gain, not the level, so tests can call it repeatedly on the same player.
            var before = Level;
            (who ?? player).m_velocity = new Vector3(1.5f, -3f, 0f);
            for (var i = 0; i < 50; i++) EngineLoop.FixedUpdate();
            return Level - before;
        }

        float Jump()
        {
            var before = Level;
            player.OnJump();
            return Level - before;
        }

        [Fact]
        public void LoadRegistersTheSkillThroughJotunn()
        {
            // Single fails if the skill was never registered or was registered twice.
            var def = Skills.s_skillDefs.Single(d => d.m_skill == HaulingPlugin.HaulingSkill);
            Assert.Equal(64, def.m_icon.texture.width);
            Assert.Equal(new SkillConfig { Identifier = "sylelix.qol.hauling.skill" }.UID, HaulingPlugin.HaulingSkill);
            Assert.Equal(0.85f, HaulingPlugin.WeightThreshold.Value);
        }

        [Fact]
        public void MovingHeavilyLoadedGainsXpPerSecond()
        {
            Carry(280f);
            // 280 counts as heavy but not full; running and crouching each double the base 0.15
            // per second.
            Assert.Equal(0.15f, Walk(), 3);
            player.m_running = true;
            Assert.Equal(0.30f, Walk(), 3);
            player.m_running = false;
            player.m_crouching = true;
            Assert.Equal(0.30f, Walk(), 3);
        }

        [Fact]
        public void FullLoadTriplesAndTakesPrecedenceOverRunning()
        {
            // 298 is expected to count as a full load, so 0.45 is three times the base rate, and
            // running adds nothing on top.
            Carry(298f);
            Assert.Equal(0.45f, Walk(), 3);
            player.m_running = true;
            Assert.Equal(0.45f, Walk(), 3);
        }

        [Fact]
        public void NoMovementXpOffTheGroundIndoorsOrStandingStill()
        {
            Carry(280f);
            player.m_onGround = false;
            Assert.Equal(0f, Walk());
            player.m_onGround = true;
            player.m_swimming = true;
            Assert.Equal(0f, Walk());
            player.m_swimming = false;
            player.m_inInterior = true;
            Assert.Equal(0f, Walk());
            player.m_inInterior = false;
            player.m_dead = true;
            Assert.Equal(0f, Walk());
            player.m_dead = false;
            // A slow horizontal drift during a steep fall earns nothing over the same 50 steps.
            player.m_velocity = new Vector3(0.5f, -9f, 0.5f);
            for (var i = 0; i < 50; i++) EngineLoop.FixedUpdate();
            Assert.Equal(0f, Level);
        }

        [Fact]
        public void ThresholdIsInclusive()
        {
            // With a 300 capacity and a 0.85 threshold the cut is 255: 254 earns nothing, 255
            // does.
            Carry(254f);
            Assert.Equal(0f, Walk());
            Carry(1f);
            Assert.True(Walk() > 0f);
        }

        [Fact]
        public void OnlyTheLocalPlayerGains()
        {
            var other = new GameObject("Other").AddComponent<Player>();
            other.GetInventory().AddItem("Stone", 140);
            other.m_velocity = Vector3.right * 2f;
            for (var i = 0; i < 50; i++) EngineLoop.FixedUpdate();
            // The skill can still be raised directly, but the remote player's capacity stays at
            // 300, so the per-level bonus is not applied to them.
            other.RaiseSkill(HaulingPlugin.HaulingSkill, 4f);
            other.OnJump();
            Assert.Equal(4f, other.GetSkillLevel(HaulingPlugin.HaulingSkill));
            Assert.Equal(300f, other.GetMaxCarryWeight());
            Object.Destroy(other.gameObject);
            // Unity destroys the object at the end of the frame, so one frame runs before the next
            // test.
            GameHost.Frames(1);
        }

        [Fact]
        public void JumpsGainXpWhenHeavyAndMoreAtFullLoad()
        {
            // 200 is below the threshold; adding 80 makes 280 (heavy, 0.4) and adding 18 makes 298
            // (full, 0.6).
            Carry(200f);
            Assert.Equal(0f, Jump());
            Carry(80f);
            Assert.Equal(0.4f, Jump(), 3);
            Carry(18f);
            Assert.Equal(0.6f, Jump(), 3);
        }

        [Fact]
        public void EachWholeLevelRaisesMaxCarryWeight()
        {
            player.RaiseSkill(HaulingPlugin.HaulingSkill, 4.9f);
            // Level 4.9 counts as 4 whole levels, so 300 plus 4 gives 304.
            Assert.Equal(304f, player.GetMaxCarryWeight());
        }

        [Fact]
        public void LoadIsMeasuredAgainstTheRaisedCapacity()
        {
            // At level 20 capacity is 320 and the threshold is 272, so 270 no longer counts as
            // heavy.
            player.RaiseSkill(HaulingPlugin.HaulingSkill, 20f);
            Carry(270f);
            Assert.Equal(0f, Walk());
        }
    }
}

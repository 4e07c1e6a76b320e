/*
 * Runs Rasputin's melee and self-targeted skills against Lemurians spawned in front of a player
 * with no crit chance. Each step is a console line sent through Type: "tick N" advances the game N
 * seconds, and the other commands set up the game or return the text the asserts look for.
 * Expected health comes from the player's damage stat times each hit's coefficient, taken away
 * from a fixed starting health. Knife-embed stacks connect the skills: melee finishers and
 * executions strip the stacks and add 100% damage per stack. PullToFiveAdrenaline is shared by the
 * roulette tests to reach the five-stack state.
 */
using System.Linq;
using EvriNia.Survivors.Rasputin;
using EvriNia.Survivors.Rasputin.Components;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rasputin.Tests
{
    // Jobs 4, 9, 11, 12, 17: karambit, flip dash, butterfly execution, russian roulette and the stat buffs.
    public class MeleeSkillTests : Session
    {
        /// <summary>
        /// Stops the player moving and enables DashKnives, then ticks 1.1 s so setup is done before
        /// any test starts. Crit is set to zero and stats recalculated so every hit deals exactly
        /// its coefficient times damage.
        /// </summary>
        public MeleeSkillTests()
        {
            Type("rasputin Move stop", "rasputin DashKnives on", "tick 1.1");
            Player.baseCrit = 0f;
            Player.RecalculateStats();
        }

        // Lemurians `dist` m ahead with `hp` health each, the player aimed at the nearest.
        static CharacterBody[] Spawn(int n, int dist, float hp = 1000f)
        {
            // Spawns the Lemurians, ticks 0.1 s so they are present, then aims the player at the
            // nearest one.
            Type($"rasputin SpawnEnemy LemurianMaster,{n},{dist}", "tick 0.1", "rasputin AimAt enemy");
            // RecalculateStats must run before health is set, so that maxHealth has already risen
            // to hp.
            foreach (var e in Enemies()) { e.baseMaxHealth = hp; e.RecalculateStats(); e.healthComponent.health = hp; }
            return Enemies();
        }

        /// <summary>
        /// Reads the roulette HUD's child Text named "Title". First() throws if no such child
        /// exists.
        /// </summary>
        static string HudTitle() => Object.FindObjectOfType<RevolverRouletteHUD>().GetComponentsInChildren<Text>().First(t => t.name == "Title").text;

        [Fact]
        public void KarambitSwingsThreeTimesInALoopAndTheThirdRips()
        {
            var e = Spawn(1, 2)[0].healthComponent;
            // Three embed stacks are put on directly, so the third swing has knives to rip.
            RasputinKit.Embed(e.body, 3);
            float d = Player.damage;
            Type("rasputin UseSkill primary", "tick 0.7", "rasputin UseSkill primary", "tick 0.7");
            // Two plain swings at 220% each leave 1000 − 4.4 × damage, and neither swing changes
            // the stack count.
            Assert.Equal(1000f - 2 * 2.2f * d, e.health, 2);
            Assert.Equal(3, e.body.GetBuffCount(RasputinBuffs.embedded));
            // 0.3 s into the third swing the animator is on the SlashHook override.
            Assert.Contains("Override=SlashHook", Type("rasputin UseSkill primary", "tick 0.3", "rasputin Anim"));
            Type("tick 0.7");
            // The third swing adds 360% plus 100% for each of the 3 ripped stacks: 1000 − (4.4 +
            // 3.6 + 3) × damage, and the stacks drop to 0.
            Assert.Equal(1000f - (2 * 2.2f + 3.6f + 3f) * d, e.health, 2);
            Assert.Equal(0, e.body.GetBuffCount(RasputinBuffs.embedded));
            // After the hook, the combo loops back to Slash1.
            Assert.Contains("Override=Slash1", Type("rasputin UseSkill primary", "tick 0.1", "rasputin Anim"));
        }

        /// <summary>
        /// A second swing 0.8 s after the first continues to Slash2, while one at 1.1 s starts over
        /// at Slash1. The grace window ends between those two times.
        /// </summary>
        [Theory]
        [InlineData("0.8", "Slash2")]
        [InlineData("1.1", "Slash1")]
        public void KarambitStepsOnWithinTheGraceAndStartsAgainAfterIt(string wait, string swing) =>
            Assert.Contains("Override=" + swing + "@", Type("rasputin UseSkill primary", "tick " + wait, "rasputin UseSkill primary", "tick 0.1", "rasputin Anim"));

        [Fact]
        public void FlipDashMovesAlongTheAimArmorsAndThrowsSixEmbeddingKnives()
        {
            var enemies = Spawn(3, 14);
            // Flattening the aim lets it be compared with the foot position, which is measured
            // from the world origin and so serves as the distance travelled if the player starts
            // there.
            Vector3 aim = Player.inputBank.aimDirection;
            aim.y = 0f;
            float d = Player.damage;
            Type("rasputin UseSkill utility", "tick 0.2");
            // 0.2 s into the dash the player is invincible and the dash armor buff shows as armor
            // 100.
            Assert.True(Player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.Contains("armor=100", Type("rasputin Stats"));
            Type("tick 0.4");
            Assert.False(Player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // By 0.6 s the invincibility is gone and the player has moved more than 8 m, within 2°
            // of the flat aim.
            Assert.True(Vector3.Angle(aim, Player.footPosition) < 2f && Player.footPosition.magnitude > 8f);
            // Six knives spread across the three enemies give each one 2 stacks and 2 × 150%
            // damage.
            Assert.All(enemies, e => Assert.Equal((2, 1000f - 2 * 1.5f * d), (e.GetBuffCount(RasputinBuffs.embedded), e.healthComponent.health)));
            // The dash armor has run out by 1.3 s.
            Assert.Contains("armor=0", Type("tick 0.7", "rasputin Stats"));
        }

        [Fact]
        public void ButterflyExecutionNeedsATargetThenBlinksBehindStunsAndBackstabs()
        {
            // With no enemy present the special reports not ready, and the use does nothing.
            Assert.Contains("ready=False executed=False", Type("rasputin UseSkill special"));
            var e = Spawn(1, 14)[0];
            RasputinKit.Embed(e, 2);
            float d = Player.damage;
            // A 0.2 s tick lets the skill find the enemy as its target.
            Assert.Contains("target=LemurianBody", Type("tick 0.2", "rasputin Skills"));
            Vector3 from = Player.corePosition;
            Type("rasputin UseSkill special", "tick 0.1");
            // A positive dot product means the player now stands past the enemy, on the far side
            // from where it started.
            Assert.True(Vector3.Dot(Player.corePosition - e.corePosition, e.corePosition - from) > 0f);
            Assert.Contains("state=StunState", Type("rasputin Enemies"));
            Assert.True(Player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Type("tick 1");
            // Six 150% stabs plus a 600% backstab plus 100% for each of the 2 ripped stacks: 1000
            // − 17 × damage, with no stacks left.
            Assert.Equal((0, 1000f - (6 * 1.5f + 6f + 2f) * d), (e.GetBuffCount(RasputinBuffs.embedded), e.healthComponent.health));
        }

        // The flurry deals 15x damage; what is left decides the execute: 15% / 20% / 25% by case tier, half for a boss.
        [Theory]
        [InlineData("1,0", false, 0.19f, true)]
        [InlineData("1,0", false, 0.21f, false)]
        [InlineData("2,1", true, 0.13f, false)]
        public void ExecutionKillsBelowTheThresholdOfTheCaseTierHalvedForBosses(string tier, bool boss, float left, bool dies)
        {
            // A null tier would keep the default case tier.
            if (tier != null) Type("rasputin SetCaseTier " + tier);
            var e = Spawn(1, 5, 10000f)[0];
            e.isBoss = boss;
            // Adding 15 × damage makes the flurry leave exactly `left` of the 10000 max. With tier
            // 1 at 20%, 0.19 dies and 0.21 lives. With tier 2 halved for a boss the threshold is
            // 12.5%, so 0.13 lives.
            e.healthComponent.health = 10000f * left + 15f * Player.damage;
            Type("tick 0.2", "rasputin UseSkill special", "tick 1.2");
            Assert.Equal(dies, !e.healthComponent.alive);
        }

        [Fact]
        public void RouletteClickGivesAdrenalineResetsSecondaryAndUtilityAndOffersAPullFor3s()
        {
            // Secondary and utility are used first so they are on cooldown. The forced click must
            // then reset them and use up the special's stock.
            string s = Type("rasputin SetSkill special,1", "rasputin UseSkill secondary", "rasputin UseSkill utility", "tick 1",
                "rasputin ForceRoulette click", "rasputin UseSkill special", "tick 0.7", "rasputin Skills", "rasputin ChatTail 1");
            Assert.Contains("secondary=RasputinShurikenFan stock=2/2 ready=True | utility=RasputinFlipDash stock=1/1 ready=True | special=RasputinRussianRoulette stock=1/1", s);
            Assert.Contains("spins the cylinder... *click*  +1 Adrenaline (1 in 6, now x1)", s);
            Assert.Equal(1, Player.GetBuffCount(RasputinBuffs.adrenaline));
            Assert.Equal("*click*", HudTitle());
            // 3 s after the click the pull offer has expired, and the special's stock is back at
            // 0/1.
            Assert.Contains("special=RasputinRussianRoulette stock=0/1", Type("tick 3", "rasputin Skills"));
        }

        // Three clicks in a streak gain +1, +2, +4 (capped at 5 stacks) and leave one chamber of 1, which always fires.
        static string PullToFiveAdrenaline()
        {
            Type("rasputin SetSkill special,1");
            int code = 0;
            for (int i = 0; i < 3; i++)
            {
                Type("rasputin ForceRoulette click", "rasputin UseSkill special", "tick 0.8");
                // The old code is read before the assignment, so each pull must change the
                // roulette result buff count.
                Assert.NotEqual(code, code = Player.GetBuffCount(RasputinBuffs.rouletteResult));
            }
            Assert.Equal(5, Player.GetBuffCount(RasputinBuffs.adrenaline));
            return Type("rasputin ChatTail 3");
        }

        [Fact]
        public void RouletteStreakGainsUpToFiveAdrenalineThenTheLastChamberBangsForTheStreakScaledBlast()
        {
            var e = Spawn(1, 5, 10000f)[0];
            // The odds go 1 in 6, 1 in 5, 1 in 3 as chambers are removed. The third gain is +2
            // instead of +4 because adrenaline stops at 5.
            Assert.Contains("+1 Adrenaline (1 in 6, now x1) || Player goes double or nothing (x2)... *click*  +2 Adrenaline (1 in 5, now x3) || Player goes double or nothing (x3)... *click*  +2 Adrenaline (1 in 3, now x5)", PullToFiveAdrenaline());
            float d = Player.damage, hp = Player.maxHealth;
            // The next pull is the last chamber, 1 in 1. At streak x4 it fires for 4600%, which is
            // why the enemy loses 46 × damage.
            Assert.Contains("(x4)... BANG!  The shot explodes for 4600% (1 in 1)", Type("rasputin UseSkill special", "tick 0.8", "rasputin ChatTail 1"));
            Assert.Equal(10000f - 46f * d, e.healthComponent.health, 1);
            // The bang costs the player a quarter of max health, grants unkillable and removes
            // every adrenaline stack.
            Assert.Equal(0.75f * hp, Player.healthComponent.health, 2);
            Assert.True(Player.HasBuff(RasputinBuffs.unkillable) && !Player.HasBuff(RasputinBuffs.adrenaline));
            Assert.Equal("BANG!  x4", HudTitle());
            Assert.Contains("Override=RouletteBang@", Type("rasputin Anim"));
        }

        [Fact]
        public void WithALegendaryCaseTheLiveChamberIsAGoldenRoundFor1500PercentOnTheAimedEnemy()
        {
            Type("rasputin SetCaseTier 2,1");
            var enemies = Spawn(2, 20);
            PullToFiveAdrenaline();
            float d = Player.damage;
            // Sorting by the angle from the aim direction puts the aimed enemy first.
            var aimed = enemies.OrderBy(e => Vector3.Angle(Player.inputBank.aimDirection, e.corePosition - Player.corePosition)).ToArray();
            Assert.Contains("GOLDEN ROUND!", Type("rasputin UseSkill special", "tick 0.8", "rasputin ChatTail 1"));
            // The golden round hits only the aimed enemy, for 15 × damage. The second enemy keeps
            // its full 1000.
            Assert.Equal((1000f - 15f * d, 1000f), (aimed[0].healthComponent.health, aimed[1].healthComponent.health));
            Assert.Equal("GOLDEN ROUND!", HudTitle());
            Assert.Contains("Override=RouletteGolden@", Type("rasputin Anim"));
        }

        [Theory]
        [InlineData(2, 4, 3, 66)]
        public void TheVerdictBuffCountEncodesOutcomeChambersAndSequence(int outcome, int chambers, int seq, int code)
        {
            // Encoding and decoding must round-trip, so the one buff count can carry outcome,
            // chamber count and sequence together.
            Assert.Equal(code, RasputinRouletteFeedback.Encode(outcome, chambers, seq));
            RasputinRouletteFeedback.Decode(code, out int o, out int c, out int s);
            Assert.Equal((outcome, chambers, seq), (o, c, s));
        }

        [Fact]
        public void DashArmorAndEachAdrenalineStackChangeStats()
        {
            Player.AddTimedBuff(RasputinBuffs.armorBuff, 1f);
            for (int i = 0; i < 2; i++) Player.AddTimedBuff(RasputinBuffs.adrenaline, 10f);
            // Two adrenaline stacks bring move speed from the body's 6.3 to 7.31 (about ×1.16) and
            // attack speed from 0.9 to about 1.12. The dash armor buff adds 100 armor, and crit
            // stays at the 0 set in the constructor.
            Assert.Contains("dmg=14.9 as=1.12 ms=7.31 crit=0 bleed=0 armor=100", Type("rasputin Stats"));
        }
    }
}

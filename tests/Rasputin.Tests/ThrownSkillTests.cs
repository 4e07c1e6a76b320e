/*
 * Fires Rasputin's thrown skills at three Lemurians and checks damage, crits, stacks and status
 * effects through a log of server damage events. The constructor subscribes to the global damage
 * event before spawning, and every hit is recorded with its inflictor's name. Helpers then filter
 * the log by that name and by enemy index. Dispose unsubscribes so that a finished test stops
 * recording hits from later ones. Timings come from "tick" commands, so each assert checks the
 * state at a known time after the throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EvriNia.Survivors.Rasputin;
using RoR2;
using RoR2.Projectile;
using Xunit;

namespace Rasputin.Tests
{
    // Jobs 5-8, 10, 13, 16: the thrown skills at three Lemurians spawned in front, and the embed/flash rules.
    public class ThrownSkillTests : Session, IDisposable
    {
        /// <summary>
        /// One entry per hit, in arrival order. The crit and ordering asserts depend on that order.
        /// </summary>
        readonly List<(string by, CharacterBody on, float damage, bool crit, DamageType type)> hits = new List<(string, CharacterBody, float, bool, DamageType)>();
        readonly List<CharacterBody> enemies;

        public ThrownSkillTests()
        {
            // The handler is attached before enemies exist, so no hit can be missed.
            GlobalEventManager.onServerDamageDealt += Record;
            Type("tick 0.1", "rasputin SpawnEnemies 3", "rasputin AimAt enemy");
            // Enemies 0 (aimed at), 1 and 2, 14 m away at -40, 0 and 40 degrees; tough enough to survive every hit.
            enemies = CharacterBody.readOnlyInstancesList.Where(b => b.teamComponent.teamIndex == TeamIndex.Monster).ToList();
            // Max health is raised after spawning so the enemies live through every skill under
            // test.
            foreach (CharacterBody e in enemies) { e.baseMaxHealth = 1000f; e.RecalculateStats(); }
        }
        public void Dispose() => GlobalEventManager.onServerDamageDealt -= Record;
        /// <summary>
        /// A Unity object that is null or destroyed counts as false here, so a hit with no
        /// inflictor is logged under an empty name.
        /// </summary>
        void Record(DamageReport r) =>
            hits.Add((r.damageInfo.inflictor ? r.damageInfo.inflictor.name : "", r.victimBody, r.damageInfo.damage, r.damageInfo.crit, r.damageInfo.damageType.damageType));
        /// <summary>
        /// StartsWith also matches instance names with suffixes, such as a projectile named
        /// "RasputinKunai(Clone)".
        /// </summary>
        IEnumerable<float> Damage(string by, int enemy) => hits.Where(h => h.by.StartsWith(by) && h.on == enemies[enemy]).Select(h => h.damage);
        int Embedded(int enemy) => enemies[enemy].GetBuffCount(RasputinBuffs.embedded);
        /// <summary>
        /// Stunned means the body's "Body" state machine is currently in StunState.
        /// </summary>
        static bool Stunned(CharacterBody b) => EntityStateMachine.FindByCustomName(b.gameObject, "Body").state is StunState;

        [Fact]
        public void KunaiHitsFor160PercentEmbedsAndCritsAfterASecondsPause()
        {
            // Gaps of 0.6 s, 1.1 s and 0.6 s between throws give crits true, false, true: after
            // the 1.1 s pause the next kunai crits again.
            Type("rasputin SetSkill primary,1", "rasputin UseSkill primary", "tick 0.6", "rasputin UseSkill primary", "tick 1.1", "rasputin UseSkill primary", "tick 0.6");
            Assert.Equal(new[] { true, false, true }, hits.Select(h => h.crit));
            Assert.All(Damage("RasputinKunai", 0), d => Assert.Equal(Player.damage * 1.6f, d, 3));
            // Each kunai that hits enemy 0 adds one embed stack.
            Assert.Equal(3, Embedded(0));
        }

        [Fact]
        public void ShurikenFanThrowsThreeEmbeddingStarsOneMorePerCaseTierWithTwoCharges()
        {
            Type("rasputin UseSkill secondary", "tick 1");
            // Hits are counted by their 160% value, so any other damage on enemy 0 is left out.
            Assert.Equal(3, Damage("RasputinShuriken", 0).Count(d => Math.Abs(d - Player.damage * 1.6f) < 1e-3f));
            Assert.Equal(3, Embedded(0));
            // The second use spends the second charge, and the third finds no stock and does
            // nothing.
            Assert.Contains("executed=True", Type("rasputin UseSkill secondary", "tick 1"));
            Assert.Contains("executed=False", Type("rasputin UseSkill secondary"));
            // One of the two charges is back by the end of the 3.1 s tick.
            Assert.Contains("stock=1/2", Type("tick 3.1", "rasputin Skills"));
            foreach (int tier in new[] { 1, 2 })
            {
                // ResetCooldowns refills the stock. The count is taken 0.2 s after the throw,
                // while the stars are still in flight: 4 at tier 1, 5 at tier 2.
                Type("rasputin SetCaseTier " + tier, "rasputin ResetCooldowns", "rasputin UseSkill secondary", "tick 0.2");
                Assert.Equal(3 + tier, UnityEngine.Object.FindObjectsOfType<ProjectileController>().Count(p => p.name.StartsWith("RasputinShuriken")));
                Type("tick 1");
            }
        }

        [Fact]
        public void FlashbangPopsFor200PercentAndFlashesAndStunsEnemiesCloseOrFacingIt()
        {
            // Enemy 1 is turned toward enemy 0, where the flashbang lands, and enemy 2 is turned
            // away from it.
            enemies[1].inputBank.aimDirection = enemies[0].corePosition - enemies[1].corePosition;
            enemies[2].inputBank.aimDirection = enemies[2].corePosition - enemies[0].corePosition;
            Type("rasputin SetSkill secondary,1", "rasputin UseSkill secondary", "tick 1");
            var pop = hits.Single();
            // Only enemy 0 takes damage, 200% with a one-second stun, so exactly one hit is
            // logged.
            Assert.Equal((enemies[0], Player.damage * 2f, DamageType.Stun1s), (pop.on, pop.damage, pop.type));
            // Enemy 0 is flashed for being close and enemy 1 for facing the pop. Enemy 2 looks
            // away and escapes.
            Assert.Equal(new[] { true, true, false }, enemies.Select(e => e.HasBuff(RasputinBuffs.flashed) && Stunned(e)));
            Type("rasputin SetSkill secondary,0", "rasputin UseSkill secondary", "tick 0.5");
            // Skip(1) drops the flashbang hit. Every star then crits because its target is
            // flashed.
            Assert.Equal(new[] { true, true, true }, hits.Skip(1).Select(h => h.crit));
            Type("tick 2.7");
            // 4.2 s after the throw the stun has ended but the flash is still on enemies 0 and 1.
            Assert.Equal(new[] { true, true, false }, enemies.Select(e => e.HasBuff(RasputinBuffs.flashed) && !Stunned(e)));
            Type("tick 0.8");
            // By 5 s the flash has gone from every enemy.
            Assert.DoesNotContain(enemies, e => e.HasBuff(RasputinBuffs.flashed));
        }

        [Fact]
        public void MolotovBurstsWithIgniteAndLeavesAFirePoolHurtingForSevenSeconds()
        {
            Type("rasputin SetSkill secondary,2", "rasputin UseSkill secondary", "tick 7");
            // After 7 s there has been one burst hit, and the pool still exists.
            Assert.Single(Damage("RasputinMolotovProjectile", 0));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ProjectileDotZone>());
            Type("tick 1");
            // One second later the pool is gone, having hit seven times. Every logged hit, burst
            // and pool alike, ignites.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ProjectileDotZone>());
            Assert.Equal(7, Damage("RasputinMolotovPool", 0).Count());
            Assert.All(hits, h => Assert.Equal(DamageType.IgniteOnHit, h.type));
        }

        [Fact]
        public void SmokeGrenadeZoneCloaksThePlayerInTheGhostOverlayAndSlowsEnemies()
        {
            CharacterModel model = Player.modelLocator.modelTransform.GetComponent<CharacterModel>();
            // Aiming slightly downward lands the grenade close by, so the player stands inside the
            // smoke.
            Type("rasputin SetSkill utility,1", "rasputin AimAt 0,-0.2,1", "rasputin UseSkill utility", "tick 1");
            Assert.Matches(@"^1 zone\(s\) .* cloak=True cloakSpeed=True$", Type("rasputin SmokeProbe").Trim());
            // Splitting on "slowed=True" gives one more piece than there are matches, so 3 matches
            // means all three enemies are slowed.
            Assert.Equal(3, Type("rasputin Enemies").Split("slowed=True").Length - 1);
            Assert.Equal("matGhostEffect", model.temporaryOverlays.Single().originalMaterial.name);
            Type("tick 9");
            // 10 s after the throw the zone, cloak, slows and ghost overlay are all gone.
            Assert.Matches(@"^0 zone\(s\) .* cloak=False cloakSpeed=False$", Type("rasputin SmokeProbe").Trim());
            Assert.DoesNotContain("slowed=True", Type("rasputin Enemies"));
            Assert.Empty(model.temporaryOverlays);
        }

        [Fact]
        public void C4SticksAndThreeSecondsLaterBlasts2000PercentIn14MetresRippingEveryKnife()
        {
            // One kunai goes to enemy 0, then two are thrown straight ahead at enemy 1, giving 1
            // and 2 stacks.
            Type("rasputin SetSkill primary,1", "rasputin UseSkill primary", "tick 0.6", "rasputin AimAt 0,0,1",
                "rasputin UseSkill primary", "tick 0.6", "rasputin UseSkill primary", "tick 0.6", "rasputin AimAt enemy");
            Assert.Equal((1, 2), (Embedded(0), Embedded(1)));
            // Clearing the log leaves only the C4 phase to check.
            hits.Clear();
            Type("rasputin SetSkill special,2", "rasputin UseSkill special", "tick 3.3");
            Assert.Empty(hits);
            // 3.3 s after the throw nothing has gone off, and the single projectile sits within
            // 1.5 m of enemy 0, stuck to it.
            Assert.InRange((UnityEngine.Object.FindObjectsOfType<ProjectileController>().Single().transform.position - enemies[0].corePosition).magnitude, 0f, 1.5f);
            Type("tick 0.5");
            Assert.Equal(Player.damage * 20f, Damage("RasputinC4", 0).Single(), 3);
            Assert.Equal(Player.damage * 20f / 4f, Damage("RasputinC4", 1).Single(), 3); // 9.6 m off: past the sweet spot
            Assert.Empty(Damage("RasputinC4", 2));
            // The blast rips every embedded knife for 100% per stack, logged under the player's
            // body: 1 × damage on enemy 0 and 2 × damage on enemy 1. Enemy 2 lies outside the 14 m
            // radius and takes nothing.
            Assert.Equal(Player.damage * 1f, Damage("RasputinBody", 0).Single(), 3);
            Assert.Equal(Player.damage * 2f, Damage("RasputinBody", 1).Single(), 3);
            Assert.Equal((0, 0), (Embedded(0), Embedded(1)));
        }

        [Fact]
        public void EmbedStacksCapAtTenAndLastTenSeconds()
        {
            Type("rasputin SetSkill primary,1");
            // Twelve kunai make twelve hits, but the stack count stops at 10.
            for (int i = 0; i < 12; i++) Type("rasputin UseSkill primary", "tick 0.6");
            Assert.Equal(10, Embedded(0));
            // 9.6 s after the last throw some stacks are still there.
            Type("tick 9");
            Assert.True(Embedded(0) > 0);
            // By 10.7 s after the last throw every stack has gone.
            Type("tick 1.1");
            Assert.Equal(0, Embedded(0));
        }

        [Fact]
        public void FlashedTakesCritsOnlyFromAnotherTeamAndUnkillableMakesEveryHitNonLethal()
        {
            CharacterBody e = enemies[0];
            e.AddTimedBuff(RasputinBuffs.flashed, 4f);
            // Each hit is (attacker, expected crit): the player's hit crits, the ally Lemurian's
            // hit does not, and a hit with no attacker does not.
            foreach (var (attacker, crit) in new[] { (Player.gameObject, true), (enemies[1].gameObject, false), (null, false) })
            {
                var hit = new DamageInfo { attacker = attacker, damage = 1f };
                e.healthComponent.TakeDamage(hit);
                // TakeDamage sets crit on the passed DamageInfo itself, so the flag is read back
                // from that object.
                Assert.Equal(crit, hit.crit);
            }
            e.AddTimedBuff(RasputinBuffs.unkillable, 4f);
            e.healthComponent.TakeDamage(new DamageInfo { attacker = Player.gameObject, damage = 5000f });
            // Unkillable makes a 5000-damage hit leave exactly 1 health.
            Assert.Equal(1f, e.healthComponent.health);
        }
    }
}

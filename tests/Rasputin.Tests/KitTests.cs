/*
 * Checks the survivor's kit on the Session host, mixing console lines sent through Type with
 * direct reads and calls on game objects and events. The helpers read a body's case variant, find
 * one named renderer on the player's model, make a body hard to kill and pick the first
 * monster-team body. Most tick lengths are chosen around the case timeline: the reel spins from
 * about 4 s after spawn, has resolved by 7.3 s and its HUD is gone by 12.3 s.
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
    // Jobs 14, 15, 18-21: the case, its variants, stuck knives, skins, the AI and the mastery.
    public class KitTests : Session
    {
        static CaseVariant Case(CharacterBody b) => RasputinCaseVariants.Current(b);
        static Renderer Part(string name) => Player.modelLocator.modelTransform.GetComponentsInChildren<Renderer>().Single(r => r.name == name);
        /// <summary>
        /// Raised base health only counts after RecalculateStats, so 1e5 keeps the body alive
        /// through long volleys.
        /// </summary>
        static void Sturdy(CharacterBody b) { b.baseMaxHealth = 1e5f; b.RecalculateStats(); }
        static CharacterBody Enemy() => CharacterBody.readOnlyInstancesList.First(b => b.teamComponent.teamIndex == TeamIndex.Monster);

        [Fact]
        public void CaseOpensAfterSpawnWithChatFinishAndReel()
        {
            // 4.1 s after spawn the reel is spinning with its HUD up; 3.2 s later (7.3 s in) the
            // case has resolved.
            Assert.Contains("buffs: RasputinCaseSpinningx1 | hud=True", Type("tick 4.1", "rasputin Report"));
            Type("tick 3.2");
            CaseVariant v = Case(Player);
            // Tier index 0, 1 or 2 picks the uppercase word shown in chat and on the HUD.
            string tier = new[] { "COMMON", "RARE", "LEGENDARY" }[v.tier];
            Assert.Contains($"buffs: RasputinCase{RasputinCaseVariants.TierNames[v.tier]}x1 {v.buff.name}x1", Type("rasputin Report"));
            Assert.Contains($"Player unboxed a {tier} case: {v.name} ({v.StatText()})", Type("rasputin ChatTail 1"));
            Assert.Same(RasputinAssets.knifeFinishes[v.tier], Part("RasputinKnives").sharedMaterial);
            Type("tick 2");
            string[] hud = Object.FindObjectOfType<CaseRouletteHUD>().GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
            Assert.Contains($"{tier}: {v.name.ToUpperInvariant()}", hud.Last(t => t.Contains(": ")));
            Assert.Contains(v.StatText("   ") + "   (this stage)", hud);
            // Three more seconds (12.3 s in) and the HUD is gone.
            Assert.Contains("hud=False", Type("tick 3", "rasputin Report"));
        }

        [Fact]
        public void VariantStatsApplyAndLifestealHealsItsShareOfDirectDamage()
        {
            // Against the base 12 damage, 105 hp and 1.20 regen, tier 2 variant 2 gives 15.0, 168
            // and 4.20, plus 30 armor.
            Assert.Contains("dmg=15.0 as=0.90 ms=6.30 crit=1 bleed=0 armor=30 hp=168 regen=4.20", Type("rasputin SetCaseTier 2,2", "rasputin Stats"));
            Type("rasputin SpawnEnemy LemurianMaster,1,2", "rasputin AimAt enemy", "tick 0.1");
            CharacterBody enemy = Enemy();
            float enemyHealth = enemy.healthComponent.health;
            Player.healthComponent.health = 50f;
            Type("rasputin UseSkill primary", "tick 0.5");
            float dealt = enemyHealth - enemy.healthComponent.health;
            Assert.True(dealt > 0f);
            // Lifesteal heals 8% of what the primary dealt: a 20-damage hit taken from 50 health
            // gives 51.6.
            Assert.Equal(50f + dealt * 0.08f, Player.healthComponent.health, 3);

            float health = Player.healthComponent.health;
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = Player.gameObject, damage = 10f, damageType = DamageType.DoT });
            // DoT damage credited to the player heals nothing.
            Assert.Equal(health, Player.healthComponent.health);
        }

        [Fact]
        public void EachEmbedStackShowsOneStuckKnifeUpToTen()
        {
            int Knives() => Enemy().GetComponentsInChildren<Transform>().Count(t => t.name == "RasputinStuckKnife");
            Type("rasputin SpawnEnemies 1", "rasputin AimAt enemy", "tick 0.1");
            // Made sturdy so the enemy survives twelve knives and the cap can be seen.
            Sturdy(Enemy());
            Type("rasputin UseSkill secondary", "tick 1");
            // One secondary volley adds 3 embed stacks and 3 knives; three more volleys would make
            // 12, but both stop at 10.
            Assert.Equal((3, 3), (Enemy().GetBuffCount(RasputinBuffs.embedded), Knives()));
            for (int i = 0; i < 3; i++) Type("rasputin ResetCooldowns", "rasputin UseSkill secondary", "tick 1");
            Assert.Equal((10, 10), (Enemy().GetBuffCount(RasputinBuffs.embedded), Knives()));
            Type("tick 10");
            Assert.Equal(0, Knives());
        }

        [Fact]
        public void SkinsSwapMeshAndMaterialsAndKnivesKeepTheCaseFinish()
        {
            Type("rasputin BecomeRasputin 1");
            Assert.Equal("RasputinMeshVoid", ((SkinnedMeshRenderer)Part("RasputinMesh")).sharedMesh.name);
            Assert.Contains("RasputinMesh mat=matRasputin_Void/", Type("rasputin Report"));
            Assert.Contains("RasputinMesh mat=matRasputin_EnderDragon/", Type("rasputin BecomeRasputin 2", "rasputin Report"));
            Type("rasputin SetCaseTier 2", "tick 0.1");
            // Applying skin 1 directly after a Legendary case swaps the body material to Void
            // while the knives keep the Legendary finish.
            Player.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(1);
            string report = Type("tick 0.1", "rasputin Report");
            Assert.Contains("RasputinMesh mat=matRasputin_Void/Hopoo Games/Deferred/Standard ", report);
            Assert.Contains("RasputinKnives mat=matRasputinKnives_Legendary/", report);
        }

        [Fact]
        public void MonsterRasputinUsesItsSkillsByItsDriversOnThePlayer()
        {
            // What hit the player: a projectile, else the attacker's Body state, else its Weapon state.
            var hits = new System.Collections.Generic.List<string>();
            System.Action<DamageReport> record = r =>
            {
                GameObject a = r.damageInfo.attacker;
                object state = EntityStateMachine.FindByCustomName(a, "Body").state;
                if (state is EntityStates.GenericCharacterMain) state = EntityStateMachine.FindByCustomName(a, "Weapon").state;
                if (r.victimBody == Player) hits.Add(r.damageInfo.inflictor != a ? r.damageInfo.inflictor.name : state.GetType().Name);
            };
            // Made sturdy so the player lives through ten seconds of the monster's attacks.
            Sturdy(Player);
            Assert.Contains("spawned 1 RasputinMonsterMaster", Type("rasputin SpawnEnemy RasputinMonsterMaster,1,20"));
            Assert.Equal(TeamIndex.Monster, Enemy().teamComponent.teamIndex);
            GlobalEventManager.onServerDamageDealt += record;
            // Unsubscribed in finally so the handler never outlives the test, even when ticking
            // throws.
            try { Type("tick 10"); } finally { GlobalEventManager.onServerDamageDealt -= record; }
            // Distinct keeps first-seen order, so this also checks the order in which each attack
            // first landed.
            Assert.Equal(new[] { "ButterflyExecution", "RasputinShurikenProjectile(Clone)", "KarambitCombo" }, hits.Distinct());
        }

        [Fact]
        public void WinningOnMonsoonAsRasputinGrantsTheMastery()
        {
            Host.StartRun("RasputinBody", DifficultyIndex.Hard);
            Assert.Contains("Achievement unlocked: Rasputin: Mastery (QUARINIA_RASPUTIN_masteryUnlockable)", Type("gameover win"));
            Assert.True(LocalUserManager.GetFirstLocalUser().userProfile.HasUnlockable("QUARINIA_RASPUTIN_masteryUnlockable"));
        }

        /// <summary>
        /// Each case breaks one condition of the mastery: the difficulty, the body or a win.
        /// </summary>
        [Theory]
        [InlineData("RasputinBody", DifficultyIndex.Normal, "win")]
        [InlineData("LemurianBody", DifficultyIndex.Hard, "win")]
        [InlineData("RasputinBody", DifficultyIndex.Eclipse1, "loss")]
        public void NoMasteryOnAnEasierDifficultyAnotherBodyOrALoss(string body, DifficultyIndex difficulty, string ending)
        {
            Host.StartRun(body, difficulty);
            Assert.DoesNotContain("Achievement", Type("gameover " + ending));
            Assert.False(LocalUserManager.GetFirstLocalUser().userProfile.HasUnlockable("QUARINIA_RASPUTIN_masteryUnlockable"));
        }

        // The roll: 55 / 35 / 10; each point of luck rolls again and keeps the best.
        [Fact]
        public void TierRollFollowsTheOddsAndTheMastersLuck()
        {
            float[] Shares()
            {
                // Forty forced cases, each given 3.3 s to resolve; the shares of tier 0 and tier 2
                // are returned.
                int[] tiers = Enumerable.Range(0, 40).Select(_ => { Type("rasputin ForceCase", "tick 3.3"); return RasputinKit.CaseTier(Player); }).ToArray();
                return new[] { 0, 2 }.Select(t => tiers.Count(x => x == t) / 40f).ToArray();
            }
            float[] plain = Shares();
            Type("rasputin GiveItems Clover", "rasputin GiveItems Clover", "rasputin GiveItems Clover");
            float[] lucky = Shares();
            // Plain odds expect about 0.55 common and 0.10 legendary. With three Clovers, four
            // rolls keep the best, so common needs four commons, 0.55^4 ≈ 0.09, and legendary
            // needs one in four, 1 − 0.9^4 ≈ 0.34, both inside the ranges.
            Assert.InRange(plain[0], 0.4f, 0.7f);
            Assert.InRange(plain[1], 0f, 0.2f);
            Assert.InRange(lucky[0], 0f, 0.25f);
            Assert.InRange(lucky[1], 0.2f, 0.6f);
        }

        [Fact]
        public void OneCasePerStagePerMaster()
        {
            Type("tick 8");
            CaseVariant first = Case(Player);
            string chat = Type("rasputin ChatTail 5");
            // A respawn on the same stage: the same case back at 4 s, no reel, no chat line.
            Type("rasputin BecomeRasputin 0", "tick 3.9");
            // 3.9 s after the respawn there is no case yet; by 4.1 s the same variant object is
            // back.
            Assert.Null(Case(Player));
            Assert.Contains("tier=" + first.tier, Type("tick 0.2", "rasputin Stats"));
            Assert.Same(first, Case(Player));
            // Four more seconds add no chat line, so the chat tail is unchanged.
            Assert.Equal(chat, Type("tick 4", "rasputin ChatTail 5"));

            // Another master opens its own.
            Type("rasputin GodMode 1", "rasputin SpawnEnemy RasputinMonsterMaster,1,60", "tick 8");
            Assert.NotNull(Case(Enemy()));

            // A death mid-reel leaves the stage caseless; the next stage opens a new case.
            Type("stage", "tick 5", "rasputin BecomeRasputin 0", "tick 8");
            Assert.Null(Case(Player));
            Assert.Contains("unboxed a", Type("stage", "tick 8"));
            Assert.NotNull(Case(Player));
        }

        // Each stat line and the stats behind it.
        [Theory]
        [InlineData("Black Gold", "(every hit crits and bleeds, +50% attack speed, +30% move speed)", "crit=101 bleed=100")]
        [InlineData("Gold Rush", "(+30% attack speed, +35% move speed, 40% shorter cooldowns, +1 Secondary and Utility charge, +1 jump)", "jumps=2 sec=3x3.00s util=2x3.60s spec=1x6.00s")]
        [InlineData("Garnet Butcher", "(+15% attack speed, +15% damage, +15% crit chance, heal 3% of damage dealt)", "dmg=13.8 as=1.03 ms=6.30 crit=16")]
        public void VariantStatLinesMatchTheStatsApplied(string variant, string lines, string stats)
        {
            string shown = Type("rasputin SetCaseTier " + variant);
            Assert.Contains(variant + " " + lines, shown);
            Assert.Contains(stats, shown);
        }
    }
}

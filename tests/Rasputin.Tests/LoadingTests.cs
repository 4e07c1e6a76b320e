/*
 * Checks that loading the plugin registers the Rasputin survivor and its parts with the game's
 * catalogs, writes its config file, adds the mod-settings controls and supplies a language string
 * for every token. Each test looks the content up through the game's public catalogs rather than
 * the plugin's own fields, so a registration step that is skipped shows up as a missing catalog
 * entry. Tests run one at a time because they share the loaded game state.
 */
using System.IO;
using System.Linq;
using Tokens = EvriNia.Modules.Tokens;
using EvriNia.Survivors.Rasputin;
using EvriNia.Survivors.Rasputin.Achievements;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rasputin.Tests
{
    // Jobs 1-3: the plugin loaded as the host example loads it.
    public class LoadingTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Host.Load runs before each one. The
        /// assembly attribute above stops the tests from running in parallel against that shared
        /// state.
        /// </summary>
        public LoadingTests() => Host.Load();

        [Fact]
        public void PluginLoadMakesRasputinSelectableWithItsBodyAndContent()
        {
            string select = Host.CharacterSelect("RasputinBody");
            Assert.StartsWith("Rasputin - The Mad Mercenary", select);
            // && binds tighter than ||, so this counts primary lines except "[Passive]", plus
            // every "[S" (secondary and special) and "[U" line. The count is 2 primaries + 3
            // secondaries + 2 utilities + 3 specials = 10, the variants the other test files
            // switch between with SetSkill.
            Assert.Equal(10, select.Split('\n').Count(l => l.StartsWith("[P") && !l.StartsWith("[Passive]") || l.StartsWith("[S") || l.StartsWith("[U")));
            Assert.Contains("[Primary] Karambit:", select);
            Assert.Contains("[Special] C4:", select);
            Assert.Contains("[Passive] Case Opening:", select);

            GameObject body = BodyCatalog.FindBodyPrefab("RasputinBody");
            CharacterBody stats = body.GetComponent<CharacterBody>();
            // Comparing one tuple checks all five base stats in a single assertion, with exact
            // float equality.
            Assert.Equal((105f, 6.3f, 0.9f, 1.2f, 0f), (stats.baseMaxHealth, stats.baseMoveSpeed, stats.baseAttackSpeed, stats.baseRegen, stats.baseArmor));
            Assert.Equal(new[] { "Body", "Weapon", "Weapon2" }, body.GetComponents<EntityStateMachine>().Select(m => m.customName));
            Transform model = body.GetComponent<ModelLocator>().modelTransform;
            Assert.Contains(model.GetComponents<HitBoxGroup>(), g => g.groupName == "KnifeGroup");
            Assert.Equal(3, model.GetComponent<ModelSkinController>().skins.Length);

            // Each case variant adds a buff named after it with its spaces removed, so a variant
            // named "A B" must register "RasputinCaseAB".
            foreach (string buff in new[] { "RasputinDashArmor", "RasputinEmbedded", "RasputinFlashed", "RasputinAdrenaline", "RasputinUnkillable" }
                .Concat(RasputinCaseVariants.All.Select(v => "RasputinCase" + v.name.Replace(" ", ""))))
                Assert.NotEqual(BuffIndex.None, BuffCatalog.FindBuffIndex(buff));
            // An unregistered prefab gets a negative index.
            Assert.True(ProjectileCatalog.GetProjectileIndex(RasputinAssets.c4ProjectilePrefab) >= 0);
            Assert.NotEqual(EffectIndex.Invalid, EffectCatalog.FindEffectIndexFromPrefab(RasputinAssets.smokeCloudEffect));
            Assert.NotNull(UnlockableCatalog.GetUnlockableDef("QUARINIA_RASPUTIN_masteryUnlockable"));
            Assert.NotNull(MasterCatalog.FindMasterPrefab("RasputinMonsterMaster"));
        }

        [Fact]
        public void ConfigHasThreeSettingsEachWithARiskOfOptionsControl()
        {
            // The config is read back from disk, so the keys and defaults checked here must
            // already have been saved in the "[Rasputin]" section.
            string cfg = File.ReadAllText(Host.plugin.Config.ConfigFilePath);
            Assert.Contains("[Rasputin]", cfg);
            foreach (string key in new[] { "someConfigBool = true", "someConfigfloat = 5", "someConfigfloat2 = 5" })
                Assert.Contains(key, cfg);
            // Single() fails unless exactly one checkbox option exists, and Assert.Same requires
            // it to wrap the same ConfigEntry object the plugin holds.
            Assert.Same(RasputinConfig.someConfigBool, ModSettingsManager.Options.OfType<CheckBoxOption>().Single().Entry);
            // ToDictionary throws if two sliders share a key, so this also shows that each slider
            // is bound to a different entry.
            var sliders = ModSettingsManager.Options.OfType<SliderOption>().ToDictionary(o => o.Entry.Definition.Key, o => (o.Config.min, o.Config.max));
            Assert.Equal((0f, 20f), sliders["someConfigfloat"]);
            Assert.Equal((0f, 50f), sliders["someConfigfloat2"]);
        }

        [Fact]
        public void EveryTokenTheSurvivorLooksUpResolves()
        {
            GameObject body = BodyCatalog.FindBodyPrefab("RasputinBody");
            SkillLocator skills = body.GetComponent<SkillLocator>();
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(body);
            var tokens = new[] { survivor.displayNameToken, survivor.descriptionToken, survivor.outroFlavorToken, body.GetComponent<CharacterBody>().subtitleNameToken,
                    skills.passiveSkill.skillNameToken, skills.passiveSkill.skillDescriptionToken, skills.passiveSkill.keywordToken,
                    UnlockableCatalog.GetUnlockableDef("QUARINIA_RASPUTIN_masteryUnlockable").nameToken,
                    Tokens.GetAchievementDescriptionToken(RasputinMasteryAchievement.identifier) }
                .Concat(skills.allSkills.SelectMany(s => s.skillFamily.variants).SelectMany(v => new[] { v.skillDef.skillNameToken, v.skillDef.skillDescriptionToken }.Concat(v.skillDef.keywordTokens)))
                .Concat(body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins.Select(s => s.nameToken));
            foreach (string token in tokens)
                Assert.NotEqual(token, Language.GetString(token));
            // The three percentages add up to 100%, and the passive's description must show all of
            // them.
            string passive = Language.GetString(skills.passiveSkill.skillDescriptionToken);
            Assert.Contains("55%", passive);
            Assert.Contains("35%", passive);
            Assert.Contains("10%", passive);
        }
    }
}

/*
 * Defines a playable Risk of Rain 2 survivor by supplying the settings a generic survivor base
 * class reads, such as bundle and prefab names, body stats and renderer materials, and by building
 * the character in InitializeCharacter. That method runs in a fixed order: unlockables, the base
 * setup, then config, entity states, tokens, assets and buffs, then state machines, skills, skins,
 * the AI master, extra body components and finally gameplay hooks. Each skill definition is stored
 * in a public static field once its Add*Skills method runs. A RecalculateStatsAPI handler turns an
 * armor buff and adrenaline stacks into stat bonuses whenever a body's stats are recalculated.
 */
using BepInEx.Configuration;
using EvriNia.Modules;
using EvriNia.Modules.Characters;
using EvriNia.Survivors.Rasputin.Components;
using EvriNia.Survivors.Rasputin.SkillStates;
using R2API;
using RoR2;
using RoR2.Skills;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin
{
    public class RasputinSurvivor : SurvivorBase<RasputinSurvivor>
    {
        /// <summary>
        /// Prefix for every language token built here; for example RASPUTIN_PREFIX + "NAME" yields
        /// "QUARINIA_RASPUTIN_NAME".
        /// </summary>
        public const string RASPUTIN_PREFIX = "QUARINIA_RASPUTIN_";

        /// <summary>
        /// Each of these is assigned in its matching Add*Skills method, so all of them stay null
        /// until InitializeSkills has run.
        /// </summary>
        public static SkillDef karambitSkill;
        public static SkillDef kunaiSkill;
        public static SkillDef shurikenSkill;
        public static SkillDef flashbangSkill;
        public static SkillDef molotovSkill;
        public static SkillDef flipDashSkill;
        public static SkillDef smokeSkill;
        public static SkillDef executionSkill;
        public static SkillDef rouletteSkill;
        public static SkillDef c4Skill;

        public override string assetBundleName => "rasputinbundle";

        public override string bodyName => "RasputinBody";

        public override string masterName => "RasputinMonsterMaster";

        public override string modelPrefabName => "mdlRasputin";
        public override string displayPrefabName => "RasputinDisplay";

        public override string survivorTokenPrefix => RASPUTIN_PREFIX;

        /// <summary>
        /// Expression-bodied, so every read builds a fresh BodyInfo and loads the portrait from
        /// assetBundle again; assetBundle has to be set before this is read. Stats here are base
        /// values: 105 health, 6.3 move speed, 0.9 attack speed and a single jump.
        /// </summary>
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = RASPUTIN_PREFIX + "NAME",
            subtitleNameToken = RASPUTIN_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texRasputinIcon"),
            bodyColor = new Color(0.62f, 0.64f, 0.68f),
            sortPosition = 100,

            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            maxHealth = 105f,
            moveSpeed = 6.3f,
            attackSpeed = 0.9f,

            cameraParamsDepth = -12f,
            cameraParamsVerticalOffset = 1.7f,
            cameraPivotPosition = new Vector3(0f, 1.05f, 0f),

            healthRegen = 1.2f,
            armor = 0f,
            jumpCount = 1,
        };

        /// <summary>
        /// Also rebuilt on each read. Each entry pairs a named child of the model with a material
        /// loaded from the bundle, one for the knives and one for the body.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
            new CustomRendererInfo
            {
                childName = "KnifeModel",
                material = Materials.LoadMaterial(assetBundle, "matRasputinKnives"),
            },
            new CustomRendererInfo
            {
                childName = "Model",
                material = Materials.LoadMaterial(assetBundle, "matRasputin"),
            }
        };

        /// <summary>
        /// Comes from RasputinUnlockables, which InitializeCharacter initialises before calling the
        /// base method, so the value is ready by then.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => RasputinUnlockables.characterUnlockableDef;

        public override ItemDisplaysBase itemDisplays => null;

        /// <summary>
        /// Nothing in this class assigns these properties, yet every setup step below reads them,
        /// so they must hold values before InitializeCharacter reaches those steps.
        /// </summary>
        public override AssetBundle assetBundle { get; protected set; }

        public override GameObject bodyPrefab { get; protected set; }

        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void Initialize()
        {
            // Adds nothing to the base behaviour.
            base.Initialize();
        }

        public override void InitializeCharacter()
        {
            // Runs ahead of base.InitializeCharacter so that characterUnlockableDef already
            // returns RasputinUnlockables' value during the base setup.
            RasputinUnlockables.Init();

            base.InitializeCharacter();

            // These come before the skill and hook steps because those steps read them:
            // RasputinTokens supplies keyword tokens, RasputinAssets the fallback icons, and
            // RasputinBuffs the buffs checked in the stat hook.
            RasputinConfig.Init();
            RasputinStates.Init();
            RasputinTokens.Init();
            RasputinAssets.Init(this.assetBundle);
            RasputinBuffs.Init(assetBundle);

            // The state machines created first are the ones the skill definitions later target by
            // name ("Body", "Weapon", "Weapon2").
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // Runs after skins, so the components and hitbox group are added to a prefab whose
            // model and skins are already configured.
            AdditionalBodySetup();

            // Hooks are subscribed last, after every buff and skill they rely on exists.
            AddHooks();
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();

            // Added to the prefab, so every spawned body carries its own copies. The tracker is
            // added in a disabled state.
            bodyPrefab.AddComponent<RasputinWeaponComponent>();
            bodyPrefab.AddComponent<CaseOpeningController>();
            bodyPrefab.AddComponent<RasputinSmokeLook>();
            bodyPrefab.AddComponent<RasputinTracker>().enabled = false;
        }

        public void AddHitboxes()
        {
            // Builds a hitbox group named "KnifeGroup" on the model from the child "KnifeHitbox".
            Prefabs.SetupHitBoxGroup(characterModelObject, "KnifeGroup", "KnifeHitbox");
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are cleared first. Body becomes the main machine, with
            // GenericCharacterMain as its main state and SpawnTeleporterState as its spawn state.
            // Two extra machines let two skills run independently: the primaries use Weapon, and
            // most secondary, utility and special skills use Weapon2.
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(EntityStates.GenericCharacterMain), typeof(EntityStates.SpawnTeleporterState));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2", null, null, true, true);
        }

        public override void InitializeSkills()
        {
            // Generic skills are cleared, then the passive and the four slots are added in order.
            // Each slot method creates its slot before filling its family.
            Skills.ClearGenericSkills(bodyPrefab);
            AddPassiveSkill();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();
        }

        /// <summary>
        /// OwnIcon loads a sprite by name from this survivor's bundle. Pick uses Unity's overloaded
        /// null check, so a missing or destroyed preferred sprite falls back to the second
        /// argument. Keywords simply returns its params array as the keyword token list.
        /// </summary>
        private Sprite OwnIcon(string name) => assetBundle.LoadAsset<Sprite>(name);
        private static Sprite Pick(Sprite preferred, Sprite fallback) => preferred != null ? preferred : fallback;
        private static string[] Keywords(params string[] tokens) => tokens;

        private void AddPassiveSkill()
        {
            // The passive is configured directly on the SkillLocator rather than through a skill
            // family, and it shows the case keyword.
            bodyPrefab.GetComponent<SkillLocator>().passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = RASPUTIN_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = RASPUTIN_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texRasputinPassiveIcon"),
                keywordToken = RasputinTokens.KeywordCase,
            };
        }

        private void AddPrimarySkills()
        {
            // Creates the primary slot and its family; the two skill defs are added to that family
            // at the end of this method.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);

            var karambit = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo
            (
                "RasputinKarambit",
                RASPUTIN_PREFIX + "PRIMARY_KARAMBIT_NAME",
                RASPUTIN_PREFIX + "PRIMARY_KARAMBIT_DESCRIPTION",
                OwnIcon("texRasputinPrimaryIcon"),
                new EntityStates.SerializableEntityStateType(typeof(KarambitCombo)),
                "Weapon",
                true
            ));
            // A three-step combo. Once 0.6 seconds pass without input after a swing, the step
            // count returns to the first swing.
            karambit.stepCount = 3;
            karambit.stepGraceDuration = 0.6f;
            karambit.keywordTokens = Keywords("KEYWORD_AGILE", RasputinTokens.KeywordRip);
            karambitSkill = karambit;

            var kunai = Skills.CreateSkillDef(new SkillDefInfo
            (
                "RasputinKunai",
                RASPUTIN_PREFIX + "PRIMARY_KUNAI_NAME",
                RASPUTIN_PREFIX + "PRIMARY_KUNAI_DESCRIPTION",
                Pick(OwnIcon("texRasputinSpecialIcon"), RasputinAssets.iconKunai),
                new EntityStates.SerializableEntityStateType(typeof(ThrowKunai)),
                "Weapon",
                true
            ));
            kunai.keywordTokens = Keywords("KEYWORD_AGILE", RasputinTokens.KeywordEmbed, RasputinTokens.KeywordTapFire);
            kunaiSkill = kunai;

            // Karambit is listed first, which makes it the first variant in the primary family.
            Skills.AddPrimarySkills(bodyPrefab, karambit, kunai);
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);

            // Two charges that recharge one at a time every 5 seconds, with one spent per throw.
            // Because mustKeyPress is false, holding the button keeps throwing while charges
            // remain, and sprinting is not cancelled. It runs on Weapon2, so it can overlap a
            // primary on Weapon.
            var shuriken = new SkillDefInfo();
            shuriken.skillName                 = "RasputinShurikenFan";
            shuriken.skillNameToken            = RASPUTIN_PREFIX + "SECONDARY_SHURIKEN_NAME";
            shuriken.skillDescriptionToken     = RASPUTIN_PREFIX + "SECONDARY_SHURIKEN_DESCRIPTION";
            shuriken.keywordTokens             = Keywords("KEYWORD_AGILE", RasputinTokens.KeywordEmbed, RasputinTokens.KeywordCase);
            shuriken.skillIcon                 = OwnIcon("texRasputinSecondaryIcon");
            shuriken.activationState           = new EntityStates.SerializableEntityStateType(typeof(ShurikenFan));
            shuriken.activationStateMachineName = "Weapon2";
            shuriken.interruptPriority         = EntityStates.InterruptPriority.Skill;
            shuriken.baseRechargeInterval      = 5f;
            shuriken.baseMaxStock              = 2;
            shuriken.rechargeStock             = 1;
            shuriken.requiredStock             = 1;
            shuriken.stockToConsume            = 1;
            shuriken.isCombatSkill             = true;
            shuriken.mustKeyPress              = false;
            shuriken.cancelSprintingOnActivation = false;
            shurikenSkill = Skills.CreateSkillDef(shuriken);

            // Flashbang and molotov set no rechargeStock, requiredStock or stockToConsume, so
            // those keep SkillDefInfo's defaults; each has a single charge on an 8 second
            // cooldown.
            var flash = new SkillDefInfo();
            flash.skillName                 = "RasputinFlashbang";
            flash.skillNameToken            = RASPUTIN_PREFIX + "SECONDARY_FLASHBANG_NAME";
            flash.skillDescriptionToken     = RASPUTIN_PREFIX + "SECONDARY_FLASHBANG_DESCRIPTION";
            flash.keywordTokens             = Keywords("KEYWORD_STUNNING", RasputinTokens.KeywordFlashed);
            flash.skillIcon                 = Pick(OwnIcon("texRasputinFlashbangIcon"), RasputinAssets.iconFlashbang);
            flash.activationState           = new EntityStates.SerializableEntityStateType(typeof(ThrowFlashbang));
            flash.activationStateMachineName= "Weapon2";
            flash.interruptPriority         = EntityStates.InterruptPriority.Skill;
            flash.baseRechargeInterval      = 8f;
            flash.baseMaxStock              = 1;
            flash.isCombatSkill             = true;
            flash.mustKeyPress              = false;
            flashbangSkill = Skills.CreateSkillDef(flash);

            var molotov = new SkillDefInfo();
            molotov.skillName                 = "RasputinMolotov";
            molotov.skillNameToken            = RASPUTIN_PREFIX + "SECONDARY_MOLOTOV_NAME";
            molotov.skillDescriptionToken     = RASPUTIN_PREFIX + "SECONDARY_MOLOTOV_DESCRIPTION";
            molotov.keywordTokens             = Keywords("KEYWORD_IGNITE");
            molotov.skillIcon                 = Pick(OwnIcon("texRasputinMolotovIcon"), RasputinAssets.iconMolotov);
            molotov.activationState           = new EntityStates.SerializableEntityStateType(typeof(ThrowMolotov));
            molotov.activationStateMachineName= "Weapon2";
            molotov.interruptPriority         = EntityStates.InterruptPriority.Skill;
            molotov.baseRechargeInterval      = 8f;
            molotov.baseMaxStock              = 1;
            molotov.isCombatSkill             = true;
            molotov.mustKeyPress              = false;
            molotovSkill = Skills.CreateSkillDef(molotov);

            Skills.AddSecondarySkills(bodyPrefab, shurikenSkill, flashbangSkill, molotovSkill);
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);

            // Runs on the Body machine with PrioritySkill interrupt priority and forces sprinting
            // for the whole state. As a non-combat skill it does not count as attacking.
            var dash = new SkillDefInfo();
            dash.skillName                 = "RasputinFlipDash";
            dash.skillNameToken            = RASPUTIN_PREFIX + "UTILITY_DASH_NAME";
            dash.skillDescriptionToken     = RASPUTIN_PREFIX + "UTILITY_DASH_DESCRIPTION";
            dash.keywordTokens             = Keywords(RasputinTokens.KeywordEmbed);
            dash.skillIcon                 = Pick(OwnIcon("texRasputinFlipDashIcon"), RasputinAssets.iconDash);
            dash.activationState           = new EntityStates.SerializableEntityStateType(typeof(FlipDash));
            dash.activationStateMachineName= "Body";
            dash.interruptPriority         = EntityStates.InterruptPriority.PrioritySkill;
            dash.baseRechargeInterval      = 6f;
            dash.baseMaxStock              = 1;
            dash.isCombatSkill             = false;
            dash.mustKeyPress              = false;
            dash.forceSprintDuringState    = true;
            dash.cancelSprintingOnActivation = false;
            flipDashSkill = Skills.CreateSkillDef(dash);

            // mustKeyPress is true, so holding the button gives one throw per press instead of
            // repeated throws. The cooldown is 12 seconds.
            var smoke = new SkillDefInfo();
            smoke.skillName                 = "RasputinSmokeGrenade";
            smoke.skillNameToken            = RASPUTIN_PREFIX + "UTILITY_SMOKE_NAME";
            smoke.skillDescriptionToken     = RASPUTIN_PREFIX + "UTILITY_SMOKE_DESCRIPTION";
            smoke.skillIcon                 = Pick(OwnIcon("texRasputinSmokeIcon"), RasputinAssets.iconSmoke);
            smoke.activationState           = new EntityStates.SerializableEntityStateType(typeof(ThrowSmoke));
            smoke.activationStateMachineName= "Weapon2";
            smoke.interruptPriority         = EntityStates.InterruptPriority.PrioritySkill;
            smoke.baseRechargeInterval      = 12f;
            smoke.baseMaxStock              = 1;
            smoke.isCombatSkill             = false;
            smoke.mustKeyPress              = true;
            smoke.cancelSprintingOnActivation = false;
            smokeSkill = Skills.CreateSkillDef(smoke);

            Skills.AddUtilitySkills(bodyPrefab, flipDashSkill, smokeSkill);
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Created as RasputinTrackingSkillDef rather than a plain SkillDef. It runs on the
            // Body machine, like the dash, and needs a fresh key press each time.
            var execution = new SkillDefInfo();
            execution.skillName                 = "RasputinButterflyExecution";
            execution.skillNameToken            = RASPUTIN_PREFIX + "SPECIAL_EXECUTION_NAME";
            execution.skillDescriptionToken     = RASPUTIN_PREFIX + "SPECIAL_EXECUTION_DESCRIPTION";
            execution.keywordTokens             = Keywords(RasputinTokens.KeywordRip, RasputinTokens.KeywordCase);
            execution.skillIcon                 = OwnIcon("texRasputinUtilityIcon");
            execution.activationState           = new EntityStates.SerializableEntityStateType(typeof(ButterflyExecution));
            execution.activationStateMachineName= "Body";
            execution.interruptPriority         = EntityStates.InterruptPriority.PrioritySkill;
            execution.baseMaxStock              = 1;
            execution.baseRechargeInterval      = 10f;
            execution.isCombatSkill             = true;
            execution.mustKeyPress              = true;
            // The SkillDefInfo overload of CreateSkillDef is used with the subclass as the type
            // argument, the same way the karambit gets a SteppedSkillDef.
            executionSkill = Skills.CreateSkillDef<RasputinTrackingSkillDef>(execution);

            // Russian Roulette runs on Weapon2 on a 6 second cooldown. It is marked non-combat and
            // keeps sprinting when activated.
            var roulette = new SkillDefInfo();
            roulette.skillName                 = "RasputinRussianRoulette";
            roulette.skillNameToken            = RASPUTIN_PREFIX + "SPECIAL_ROULETTE_NAME";
            roulette.skillDescriptionToken     = RASPUTIN_PREFIX + "SPECIAL_ROULETTE_DESCRIPTION";
            roulette.keywordTokens             = Keywords(RasputinTokens.KeywordAdrenaline, RasputinTokens.KeywordUnkillable, RasputinTokens.KeywordCase);
            roulette.skillIcon                 = Pick(OwnIcon("texRasputinRouletteIcon"), RasputinAssets.iconRoulette);
            roulette.activationState           = new EntityStates.SerializableEntityStateType(typeof(RussianRoulette));
            roulette.activationStateMachineName= "Weapon2";
            roulette.interruptPriority         = EntityStates.InterruptPriority.PrioritySkill;
            roulette.baseMaxStock              = 1;
            roulette.baseRechargeInterval      = 6f;
            roulette.isCombatSkill             = false;
            roulette.mustKeyPress              = true;
            roulette.cancelSprintingOnActivation = false;
            rouletteSkill = Skills.CreateSkillDef(roulette);

            // C4 uses Weapon2, has a 12 second cooldown and needs a separate press for each throw.
            var c4 = new SkillDefInfo();
            c4.skillName                 = "RasputinC4";
            c4.skillNameToken            = RASPUTIN_PREFIX + "SPECIAL_C4_NAME";
            c4.skillDescriptionToken     = RASPUTIN_PREFIX + "SPECIAL_C4_DESCRIPTION";
            c4.keywordTokens             = Keywords(RasputinTokens.KeywordRip);
            c4.skillIcon                 = Pick(OwnIcon("texRasputinC4Icon"), RasputinAssets.iconC4);
            c4.activationState           = new EntityStates.SerializableEntityStateType(typeof(ThrowC4));
            c4.activationStateMachineName= "Weapon2";
            c4.interruptPriority         = EntityStates.InterruptPriority.PrioritySkill;
            c4.baseMaxStock              = 1;
            c4.baseRechargeInterval      = 12f;
            c4.isCombatSkill             = true;
            c4.mustKeyPress              = true;
            c4Skill = Skills.CreateSkillDef(c4);

            // Execution is listed first, so it is the first special variant.
            Skills.AddSpecialSkills(bodyPrefab, executionSkill, rouletteSkill, c4Skill);
        }

        public override void InitializeSkins()
        {
            // The skin controller is added to the prefab model. The model's current
            // baseRendererInfos act as the default skin's renderer layout and are also passed to
            // the extra skins.
            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;
            List<SkinDef> skins = new List<SkinDef>();

            SkinDef defaultSkin = Skins.CreateSkinDef(
                "DEFAULT_SKIN",
                RasputinSkins.DefaultIcon(assetBundle),
                defaultRendererinfos,
                prefabCharacterModel.gameObject);
            // The default skin is added first, so it sits at index 0 in the final array.
            skins.Add(defaultSkin);

            // RasputinSkins builds the remaining skins from the same renderer infos and model
            // object, and they follow the default in order.
            skins.AddRange(RasputinSkins.Create(assetBundle, defaultRendererinfos, prefabCharacterModel.gameObject));

            // RasputinKnifeFinishKeeper is added to the model object that holds the skin
            // controller.
            prefabCharacterModel.gameObject.AddComponent<RasputinKnifeFinishKeeper>();

            // The array is assigned only after the list is complete.
            skinController.skins = skins.ToArray();

            // The display prefab shares the same skin array, so the lobby model offers the same
            // skins in the same order. A controller is added there first if the display prefab has
            // none.
            if (displayPrefab)
            {
                ModelSkinController displaySkinController = displayPrefab.GetComponent<ModelSkinController>();
                if (!displaySkinController)
                    displaySkinController = displayPrefab.AddComponent<ModelSkinController>();
                displaySkinController.skins = skinController.skins;
            }
        }

        public override void InitializeCharacterMaster()
        {
            // Sets up the AI master named masterName for this body prefab.
            RasputinAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            // Registered once per InitializeCharacter call. The handler runs for every body whose
            // stats are recalculated, not only this survivor.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            // Other gameplay setup is done in RasputinKit and RasputinStuckKnives after the stat
            // hook is subscribed.
            RasputinKit.Init();

            RasputinStuckKnives.Init();
        }

        /// <summary>
        /// The armor buff is checked as present or absent, so any number of stacks gives a flat
        /// +100 armor. Adrenaline scales with stacks; for example, if adrenalineDamage were 0.1,
        /// three stacks would add 0.3 to damageMultAdd. The attack speed and move speed bonuses
        /// follow the same rule. With zero stacks the branch is skipped and no bonus applies.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(RasputinBuffs.armorBuff))
            {
                args.armorAdd += 100;
            }

            int adCount = sender.GetBuffCount(RasputinBuffs.adrenaline);
            if (adCount > 0)
            {
                args.damageMultAdd += RasputinStaticValues.adrenalineDamage * adCount;
                args.attackSpeedMultAdd += RasputinStaticValues.adrenalineAttackSpeed * adCount;
                args.moveSpeedMultAdd += RasputinStaticValues.adrenalineMoveSpeed * adCount;
            }
        }
    }
}

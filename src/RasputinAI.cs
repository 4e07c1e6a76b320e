/*
 * Builds an AI master prefab for the given body and fills it with AISkillDriver components that
 * pick which skill to use. Init creates the master, tightens aiming on its BaseAI, adds ten skill
 * drivers through Driver and ends with a skill-less chase driver. Drivers are appended in call
 * order, so moving a call changes its priority.
 */
using RoR2;
using UnityEngine;
using R2API;
using EvriNia.Modules;
using RoR2.CharacterAI;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject masterPrefab = Prefabs.CreateBlankMasterPrefab(bodyPrefab, masterName);

            // GetComponent returns null if the blank master has no BaseAI, and the next assignment
            // would then throw.
            BaseAI ba = masterPrefab.GetComponent<BaseAI>();
            ba.aimVectorDampTime = 0.1f;
            ba.aimVectorMaxSpeed = 360f;

            // Priority order — first driver that passes is used
            Driver(masterPrefab, "Special Execution", SkillSlot.Special,        RasputinSurvivor.executionSkill,
                   0f, 40f, AISkillDriver.MovementType.ChaseMoveTarget,         requireLoS: true);
            // aimConfirm sets activationRequiresAimConfirmation, so C4 is pressed only once aim is
            // confirmed; the other thrown or ranged skills pass it too.
            Driver(masterPrefab, "Special C4",        SkillSlot.Special,        RasputinSurvivor.c4Skill,
                   0f, 30f, AISkillDriver.MovementType.StrafeMovetarget,        requireLoS: true, aimConfirm: true);
            // Raises the own-health floor from Driver's negative infinity to 0.5; at 40% health,
            // for example, Roulette is skipped and selection moves on.
            Driver(masterPrefab, "Special Roulette",  SkillSlot.Special,        RasputinSurvivor.rouletteSkill,
                   0f, 30f, AISkillDriver.MovementType.StrafeMovetarget).minUserHealthFraction = 0.5f;
            // Its 0.5 cap mirrors Roulette's floor, so at 40% health Smoke, fleeing the enemy, can
            // be chosen instead.
            Driver(masterPrefab, "Utility Smoke",     SkillSlot.Utility,        RasputinSurvivor.smokeSkill,
                   0f, 20f, AISkillDriver.MovementType.FleeMoveTarget).maxUserHealthFraction = 0.5f;
            // A minimum distance of 8 keeps the dash from being chosen while the enemy is closer
            // than 8 units.
            Driver(masterPrefab, "Utility Flip Dash", SkillSlot.Utility,        RasputinSurvivor.flipDashSkill,
                   8f, 25f, AISkillDriver.MovementType.StrafeMovetarget,        requireLoS: true);
            // Each driver's requiredSkill ties it to one SkillDef, so of the three Secondary
            // drivers only the one matching the equipped skill applies.
            Driver(masterPrefab, "Secondary Shurikens", SkillSlot.Secondary,    RasputinSurvivor.shurikenSkill,
                   0f, 30f, AISkillDriver.MovementType.ChaseMoveTarget,         requireLoS: true, aimConfirm: true);
            Driver(masterPrefab, "Secondary Flashbang", SkillSlot.Secondary,    RasputinSurvivor.flashbangSkill,
                   0f, 25f, AISkillDriver.MovementType.ChaseMoveTarget,         requireLoS: true, aimConfirm: true);
            Driver(masterPrefab, "Secondary Molotov",   SkillSlot.Secondary,    RasputinSurvivor.molotovSkill,
                   0f, 25f, AISkillDriver.MovementType.StrafeMovetarget,        requireLoS: true, aimConfirm: true);
            // Setting requireSkillReady to false overrides Driver's default, so the primary driver
            // can be selected within 8 units even when the skill is not ready.
            Driver(masterPrefab, "Primary Karambit",  SkillSlot.Primary,        RasputinSurvivor.karambitSkill,
                   0f, 8f,  AISkillDriver.MovementType.ChaseMoveTarget).requireSkillReady = false;
            Driver(masterPrefab, "Primary Kunai",     SkillSlot.Primary,        RasputinSurvivor.kunaiSkill,
                   0f, 35f, AISkillDriver.MovementType.StrafeMovetarget,        requireLoS: true, aimConfirm: true)
                .requireSkillReady = false;

            // Lowest priority: always close the gap when nothing else fires
            AISkillDriver chase = masterPrefab.AddComponent<AISkillDriver>();
            // Built without Driver, so unset fields keep AISkillDriver's defaults; with no slot
            // and unlimited range it can be picked at any distance when no earlier driver passes.
            chase.customName        = "Chase";
            chase.skillSlot         = SkillSlot.None;
            chase.requireSkillReady = false;
            chase.minDistance       = 0f;
            chase.maxDistance       = float.PositiveInfinity;
            chase.moveTargetType    = AISkillDriver.TargetType.CurrentEnemy;
            chase.movementType      = AISkillDriver.MovementType.ChaseMoveTarget;
            chase.moveInputScale    = 1f;
            chase.aimType           = AISkillDriver.AimType.AtMoveTarget;
            chase.buttonPressType   = AISkillDriver.ButtonPressType.Hold;
        }

        /// <summary>
        /// Writes a fixed baseline onto the new component: open health ranges, no ground or
        /// aim-target requirement, no equipment or sprinting. Only the parameters vary per call;
        /// anything else is changed on the returned driver.
        /// </summary>
        private static AISkillDriver Driver(
            GameObject master,
            string name,
            SkillSlot slot,
            RoR2.Skills.SkillDef requiredSkill,
            float minDistance,
            float maxDistance,
            AISkillDriver.MovementType movement,
            bool requireLoS   = false,
            bool aimConfirm   = false)
        {
            AISkillDriver d             = master.AddComponent<AISkillDriver>();
            d.customName                = name;
            d.skillSlot                 = slot;
            d.requiredSkill             = requiredSkill;
            d.requireSkillReady         = true;
            d.requireEquipmentReady     = false;
            d.minUserHealthFraction     = float.NegativeInfinity;
            d.maxUserHealthFraction     = float.PositiveInfinity;
            d.minTargetHealthFraction   = float.NegativeInfinity;
            d.maxTargetHealthFraction   = float.PositiveInfinity;
            d.minDistance               = minDistance;
            d.maxDistance               = maxDistance;
            d.selectionRequiresTargetLoS = requireLoS;
            d.selectionRequiresOnGround  = false;
            d.selectionRequiresAimTarget = false;
            // A value of -1 here and for driverUpdateTimerOverride leaves selections uncapped and
            // keeps the default update timer.
            d.maxTimesSelected          = -1;
            d.moveTargetType            = AISkillDriver.TargetType.CurrentEnemy;
            d.activationRequiresTargetLoS    = false;
            d.activationRequiresAimTargetLoS = false;
            d.activationRequiresAimConfirmation = aimConfirm;
            d.movementType              = movement;
            d.moveInputScale            = 1f;
            d.aimType                   = AISkillDriver.AimType.AtMoveTarget;
            d.ignoreNodeGraph           = false;
            d.shouldSprint              = false;
            d.shouldFireEquipment       = false;
            d.buttonPressType           = AISkillDriver.ButtonPressType.Hold;
            d.driverUpdateTimerOverride = -1f;
            d.resetCurrentEnemyOnNextDriverSelection = false;
            d.noRepeat                  = false;
            d.nextHighPriorityOverride  = null;
            return d;
        }
    }
}

/*
 * Builds the skill setup of a body. ClearGenericSkills strips existing GenericSkill components.
 * CreateGenericSkillWithSkillFamily adds a GenericSkill with a new, empty SkillFamily for a slot
 * and hooks it into the SkillLocator, and the Add*Skills helpers append SkillDef variants to those
 * families. CreateSkillDef copies a SkillDefInfo onto a new SkillDef of any subtype and registers
 * it with Content. A slot's family must be created before skills are added to it, because the
 * helpers reach it through the SkillLocator.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvriNia.Modules
{
    public static class Skills
    {
        #region genericskills
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // Searches the children too, so skills on child objects are removed as well.
            foreach (GenericSkill obj in bodyPrefab.GetComponentsInChildren<GenericSkill>())
                Object.DestroyImmediate(obj);
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, SkillSlot skillSlot)
        {
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    // The assignment both stores the new skill in the locator slot and returns it.
                    return skillLocator.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary");
                case SkillSlot.Secondary:
                    return skillLocator.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary");
                case SkillSlot.Utility:
                    return skillLocator.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility");
                case SkillSlot.Special:
                    return skillLocator.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special");
            }
            // Any slot other than the four named ones is logged and yields null.
            Log.Error($"could not create GenericSkill for slot {skillSlot}");
            return null;
        }

        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;

            SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();
            // For example, prefab "ExampleBody" and family "Primary" give
            // "ExampleBodyPrimaryFamily".
            newFamily.name = targetPrefab.name + familyName + "Family";
            // Starting with an empty array lets AddSkillsToFamily concatenate onto it.
            newFamily.variants = new SkillFamily.Variant[0];

            // Sets the family field directly on the new component.
            skill._skillFamily = newFamily;
            Content.AddSkillFamily(newFamily);
            return skill;
        }
        #endregion

        #region skillfamilies
        //everything calls this
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // Existing variants stay first and new ones follow in argument order; the same def
            // passed twice appears twice.
            skillFamily.variants = skillFamily.variants.Concat(skillDefs.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef })).ToArray();
        }

        /// <summary>
        /// The slot must already hold a GenericSkill from CreateGenericSkillWithSkillFamily, or
        /// primary is null here.
        /// </summary>
        public static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        public static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        public static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        public static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        #endregion

        #region skilldefs
        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        /// <summary>
        /// Generic so subtypes such as SteppedSkillDef get the same fields and registration.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();

            skillDef.skillName = skillDefInfo.skillName;
            // The Unity object name matches skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            // The priority the skill itself uses when it interrupts a running state.
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            // Registered on creation, so any def made here ends up in the content pack even if no
            // family uses it.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
        #endregion
    }

    /// <summary>
    /// Everything a skill def needs, with the usual defaults: one stock, a combat skill that cancels sprinting.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// An empty array, not null, when a skill has no keywords.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;
        /// <summary>
        /// One stock, regained one at a time, with one needed and one spent per use.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        public SkillDefInfo() { }

        /// <summary>
        /// For primaries: no cooldown, uses no stock, interruptible at any time. Agile skills don't cancel sprinting.
        /// </summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            this.interruptPriority = InterruptPriority.Any;
            // With 0 required and 0 consumed, the skill can be used at any time regardless of
            // stock.
            this.requiredStock = 0;
            this.stockToConsume = 0;
            // Agile skills keep sprinting and get the agile keyword; other skills cancel sprinting
            // and keep the empty keyword list.
            this.cancelSprintingOnActivation = !agile;
            if (agile) this.keywordTokens = new string[] { "KEYWORD_AGILE" };
        }
    }
}

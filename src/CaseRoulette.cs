/*
 * Defines nine case variants in three tiers, each a set of stat bonuses, and ties them to the game
 * through buffs. Init runs from RasputinBuffs.Init once the tier buffs exist. It numbers each
 * variant, gives each its own buff, and hooks stat recalculation and server damage. GrantServer
 * clears every case buff and then adds one tier buff and one variant buff, and Current finds a
 * body's case by that variant buff. The stat hook turns the found variant into stat coefficients,
 * and the damage hook heals its owner by the variant's lifesteal share.
 */
using System.Collections.Generic;
using System.Linq;
using EvriNia.Modules;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin
{
    public class CaseVariant
    {
        /// <summary>
        /// Set by Init to the variant's position in All, not in the initializers.
        /// </summary>
        public int index;
        public int tier;
        public string name;
        public string flavor;
        public BuffDef buff;
        public float attackSpeed;
        public float damage;
        public float moveSpeed;
        public float crit;
        public float armor;
        public float maxHealth;
        public float regen;
        public float cooldowns;     // negative shortens, applied to every skill
        public int jumps;
        public int extraCharges;
        /// <summary>
        /// Fraction of direct damage returned as healing, e.g. 0.03 heals 3 for a 100-damage hit.
        /// </summary>
        public float lifesteal;
        /// <summary>
        /// Like crit, counted in percentage points, not as a fraction.
        /// </summary>
        public float bleed;

        // One line for each stat the case changes.
        public List<string> StatLines()
        {
            // Turns a fraction into signed percent text: 0.12 gives "+12%", -0.1 gives "-10%"
            // because the minus comes from the number itself.
            string Pct(float v) => (v > 0 ? "+" : "") + Mathf.RoundToInt(v * 100f) + "%";
            var lines = new List<string>();
            if (crit >= 100f && bleed >= 100f) lines.Add("every hit crits and bleeds");
            if (attackSpeed != 0f) lines.Add(Pct(attackSpeed) + " attack speed");
            if (damage != 0f) lines.Add(Pct(damage) + " damage");
            if (moveSpeed != 0f) lines.Add(Pct(moveSpeed) + " move speed");
            if (crit != 0f && crit < 100f) lines.Add("+" + crit + "% crit chance");
            if (bleed != 0f && bleed < 100f) lines.Add("+" + bleed + "% bleed chance");
            if (maxHealth != 0f) lines.Add(Pct(maxHealth) + " max health");
            if (armor != 0f) lines.Add("+" + armor + " armor");
            if (regen != 0f) lines.Add("+" + regen.ToString("0.#") + " HP/s regen");
            // Cooldowns are stored negative, so the sign is flipped: -0.15 reads "15% shorter
            // cooldowns".
            if (cooldowns != 0f) lines.Add(Mathf.RoundToInt(-cooldowns * 100f) + "% shorter cooldowns");
            if (extraCharges != 0) lines.Add("+" + extraCharges + " Secondary and Utility charge");
            if (jumps != 0) lines.Add("+" + jumps + " jump");
            if (lifesteal != 0f) lines.Add("heal " + Mathf.RoundToInt(lifesteal * 100f) + "% of damage dealt");
            return lines;
        }

        public string StatText(string separator = ", ") => string.Join(separator, StatLines());
    }

    public static class RasputinCaseVariants
    {
        /// <summary>
        /// Both arrays are indexed by a variant's tier, 0 to 2.
        /// </summary>
        public static readonly string[] TierNames = { "Common", "Rare", "Legendary" };
        public static readonly string[] TierHex = { "26FF73", "FF2E2E", "FFCC4D" };

        /// <summary>
        /// Order matters: Init numbers variants by position, and Current returns the first match in
        /// this order.
        /// </summary>
        public static readonly CaseVariant[] All =
        {
            // Common
            new CaseVariant { tier = 0, name = "Emerald Fang", flavor = "Sharp and simple.", attackSpeed = 0.2f, crit = 5f },
            new CaseVariant { tier = 0, name = "Jade Runner", flavor = "Light on his feet.", moveSpeed = 0.12f, attackSpeed = 0.1f, jumps = 1 },
            new CaseVariant { tier = 0, name = "Malachite Guard", flavor = "Hard to put down.", armor = 15f, maxHealth = 0.1f, regen = 1.5f },
            // Rare
            new CaseVariant { tier = 1, name = "Ruby Rush", flavor = "Fast hands, faster feet.", attackSpeed = 0.3f, damage = 0.15f, moveSpeed = 0.2f },
            new CaseVariant { tier = 1, name = "Garnet Butcher", flavor = "Drinks what he spills.", damage = 0.15f, attackSpeed = 0.15f, crit = 15f, lifesteal = 0.03f },
            new CaseVariant { tier = 1, name = "Crimson Bulwark", flavor = "Plates, and patience.", armor = 25f, maxHealth = 0.2f, damage = 0.1f, cooldowns = -0.15f },
            // Legendary
            new CaseVariant { tier = 2, name = "Black Gold", flavor = "Every cut is the deep one.", attackSpeed = 0.5f, moveSpeed = 0.3f, crit = 100f, bleed = 100f },
            new CaseVariant { tier = 2, name = "Gold Rush", flavor = "Never out of tricks.", cooldowns = -0.4f, extraCharges = 1, moveSpeed = 0.35f, attackSpeed = 0.3f, jumps = 1 },
            new CaseVariant { tier = 2, name = "Mad Monk", flavor = "They say he cannot be killed.", maxHealth = 0.6f, armor = 30f, damage = 0.25f, regen = 3f, lifesteal = 0.08f },
        };

        /// <summary>
        /// Builds a new array on each call; a tier no variant has gives an empty array.
        /// </summary>
        public static CaseVariant[] OfTier(int tier) => All.Where(v => v.tier == tier).ToArray();

        public static void Init()
        {
            // Each entry falls back to null when its tier buff was not created, so variant buffs
            // of that tier get no icon.
            var sprites = new[]
            {
                RasputinBuffs.caseCommon ? RasputinBuffs.caseCommon.iconSprite : null,
                RasputinBuffs.caseRare ? RasputinBuffs.caseRare.iconSprite : null,
                RasputinBuffs.caseLegendary ? RasputinBuffs.caseLegendary.iconSprite : null,
            };
            var tierColors = new[] { RasputinBuffs.commonColor, RasputinBuffs.rareColor, RasputinBuffs.legendaryColor };
            for (int i = 0; i < All.Length; i++)
            {
                All[i].index = i;
                // The buff name drops spaces, e.g. "Emerald Fang" becomes
                // "RasputinCaseEmeraldFang"; tier picks both icon and color, so it must be 0 to 2.
                All[i].buff = Content.CreateAndAddBuff("RasputinCase" + All[i].name.Replace(" ", ""),
                    sprites[All[i].tier], tierColors[All[i].tier], false, false);
            }
            RecalculateStatsAPI.GetStatCoefficients += GetStatCoefficients;
            RoR2.GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        /// <summary>
        /// Returns null for a missing body or one with no variant buff.
        /// </summary>
        public static CaseVariant Current(CharacterBody body)
        {
            if (!body) return null;
            for (int i = 0; i < All.Length; i++)
                if (All[i].buff && body.HasBuff(All[i].buff)) return All[i];
            return null;
        }

        public static void ClearServer(CharacterBody body)
        {
            // Buffs are changed only on the server; the while loops strip every stack, not just
            // one.
            if (!NetworkServer.active || !body) return;
            foreach (var tierBuff in new[] { RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary })
                while (tierBuff && body.HasBuff(tierBuff)) body.RemoveBuff(tierBuff);
            foreach (var v in All)
                while (v.buff && body.HasBuff(v.buff)) body.RemoveBuff(v.buff);
        }

        public static void GrantServer(CharacterBody body, CaseVariant v)
        {
            if (!NetworkServer.active || !body || v == null) return;
            // Clearing first leaves at most one variant buff, so Current cannot pick an older
            // case.
            ClearServer(body);
            var tierBuffs = new[] { RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary };
            body.AddBuff(tierBuffs[v.tier]);
            body.AddBuff(v.buff);
        }

        /// <summary>
        /// Runs during stat recalculation for every body, and bodies without a case buff return at
        /// once. Fractions add to the multipliers, e.g. attackSpeed 0.2 adds 20%.
        /// </summary>
        private static void GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            var v = Current(sender);
            if (v == null) return;
            args.attackSpeedMultAdd += v.attackSpeed;
            args.damageMultAdd += v.damage;
            args.moveSpeedMultAdd += v.moveSpeed;
            args.critAdd += v.crit;
            args.bleedChanceAdd += v.bleed;
            args.armorAdd += v.armor;
            args.healthMultAdd += v.maxHealth;
            args.baseRegenAdd += v.regen;
            // Regen also grows per level at a fifth of its base value: Malachite Guard's 1.5 adds
            // 0.3 per level.
            args.levelRegenAdd += v.regen * 0.2f;
            if (v.cooldowns != 0f)
                args.allSkills.cooldownMultiplier *= Mathf.Max(0.05f, 1f + v.cooldowns);
            args.jumpCountAdd += v.jumps;
            if (v.extraCharges != 0)
            {
                // The same count of charges goes to both the Secondary and the Utility skill.
                args.secondarySkill.bonusStockAdd += v.extraCharges;
                args.utilitySkill.bonusStockAdd += v.extraCharges;
            }
        }

        // Heals the attacker a share of the direct damage it deals; damage over time doesn't count.
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report?.damageInfo == null) return;
            var attacker = report.attackerBody;
            // Skips self-damage and an attacker that is dead or has no health component.
            if (!attacker || attacker == report.victimBody || !attacker.healthComponent || !attacker.healthComponent.alive) return;
            // The DoT flag filters out bleed ticks and other damage over time.
            if ((report.damageInfo.damageType & DamageType.DoT) != 0 || report.damageDealt <= 0f) return;
            var v = Current(attacker);
            if (v == null || v.lifesteal <= 0f) return;
            // For example, Mad Monk's 0.08 on a 250-damage hit heals 20.
            attacker.healthComponent.Heal(report.damageDealt * v.lifesteal, default);
        }
    }
}

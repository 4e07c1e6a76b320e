/*
 * Registers every localized string for the Rasputin survivor under keys that share one prefix. The
 * strings cover the name, description, lore and outros, the keyword popups, the passive and each
 * skill. Most descriptions are built at registration time from numbers in RasputinStaticValues, so
 * the text shows the tuning values as they stand when AddRasputinTokens runs. Pct and Dmg turn a
 * coefficient into a rounded whole percent, and Dmg also wraps it in the damage style.
 * PassiveDescription works out the case-tier odds and pairs them with the tier names and colors
 * from RasputinCaseVariants. Init is the entry point and only forwards to AddRasputinTokens.
 */
using EvriNia.Modules;
using System;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinTokens
    {
        /// <summary>
        /// Root of every key registered below. Changing it renames all of them, including the
        /// achievement tokens that RasputinUnlockables finds through the same Prefix.
        /// </summary>
        public static string Prefix { get { return "QUARINIA_RASPUTIN_"; } }

        /// <summary>
        /// Each keyword key is rebuilt from Prefix on every read. The text is the same every time,
        /// so other code can read these properties to refer to the keys registered here.
        /// </summary>
        public static string KeywordEmbed { get { return Prefix + "KEYWORD_EMBED"; } }
        public static string KeywordRip { get { return Prefix + "KEYWORD_RIP"; } }
        public static string KeywordFlashed { get { return Prefix + "KEYWORD_FLASHED"; } }
        public static string KeywordAdrenaline { get { return Prefix + "KEYWORD_ADRENALINE"; } }
        public static string KeywordUnkillable { get { return Prefix + "KEYWORD_UNKILLABLE"; } }
        public static string KeywordTapFire { get { return Prefix + "KEYWORD_TAPFIRE"; } }
        public static string KeywordCase { get { return Prefix + "KEYWORD_CASE"; } }

        /// <summary>
        /// Registers all text in one call. Every description reads its numbers here, so anything
        /// tuned after this call will not show up in the text.
        /// </summary>
        public static void Init()
        {
            AddRasputinTokens();
        }

        /// <summary>
        /// Builds the passive text with the odds in the order common, rare, legendary. For example,
        /// rareChance 0.2 and legendaryChance 0.05 give 75, 20 and 5. It indexes TierHex and
        /// TierNames at 0 to 2, so both arrays need at least three entries in that same tier order.
        /// </summary>
        private static string PassiveDescription()
        {
            // Whole-number percents for the three tiers, e.g. 0.55 gives 55. Common takes what
            // rare and legendary leave.
            int[] percents = new int[]
            {
                (int)Math.Round((1f - RasputinStaticValues.rareChance - RasputinStaticValues.legendaryChance) * 100f),
                (int)Math.Round(RasputinStaticValues.rareChance * 100f),
                (int)Math.Round(RasputinStaticValues.legendaryChance * 100f)
            };

            // A '#' is written before each TierHex entry, so the entries must be bare hex digits.
            // A leading '#' in an entry would double it and break the color tag.
            return "At the start of every stage, <style=cIsUtility>open a case</style> for a bonus that lasts the whole stage: "
                + $"<color=#{RasputinCaseVariants.TierHex[0]}>{RasputinCaseVariants.TierNames[0]} {percents[0]}%</color>, "
                + $"<color=#{RasputinCaseVariants.TierHex[1]}>{RasputinCaseVariants.TierNames[1]} {percents[1]}%</color>, "
                + $"<color=#{RasputinCaseVariants.TierHex[2]}>{RasputinCaseVariants.TierNames[2]} {percents[2]}%</color>, "
                + "each with <style=cIsUtility>3 variants</style> of different stats. <style=cIsUtility>Luck</style> opens extra cases.";
        }

        /// <summary>
        /// Scales a coefficient to a whole percent. For example, 1.5 gives "150%" and 0.55 gives
        /// "55%". The float product widens to double for Math.Round, which rounds half to even by
        /// default, so an exact 12.5 prints as 12.
        /// </summary>
        private static string Pct(float coefficient)
        {
            return $"{Math.Round(100f * coefficient)}%";
        }

        /// <summary>
        /// Styled damage fragment used throughout the skill text. For example, 2.5 becomes "250%
        /// damage" inside a cIsDamage style tag.
        /// </summary>
        private static string Dmg(float coefficient)
        {
            return $"<style=cIsDamage>{Pct(coefficient)} damage</style>";
        }

        /// <summary>
        /// Each Language.Add pairs a full key with its display text. The key is either Prefix plus
        /// a suffix or one of the keyword properties above.
        /// </summary>
        public static void AddRasputinTokens()
        {
            string prefix = Prefix;
            // Platform line break. The description puts two of these between tips so that each "<
            // ! >" tip sits in its own paragraph.
            string nl = Environment.NewLine;

            // Flavor sentence first, then the gameplay tips after the color tag, joined into a
            // single DESCRIPTION string.
            string desc = "Rasputin is an unhinged Russian knife mercenary who lives for the next unboxing."
                + "<color=#CCD3E0>" + nl + nl
                + "< ! > Thrown blades stay embedded in enemies. Rip them out with the Karambit's third slash, the Execution backstab or a C4." + nl + nl
                + "< ! > Flash enemies before you go in: every hit on a Flashed enemy is a Critical Strike, for the whole team." + nl + nl
                + "< ! > Flip Dash goes wherever you aim, including straight up." + nl + nl
                + "< ! > Butterfly Execution only fires with a red lock-on reticle on the target. It never misses." + nl + nl
                + "< ! > Russian Roulette gets riskier with every blank. Know when to stop." + nl + nl;

            string outroFlavor = "..and so he left, still chasing the black knife.";
            string outroFailure = "..and so he vanished, his last case unopened.";

            // Character identity strings. Their suffixes (NAME, DESCRIPTION, SUBTITLE, LORE,
            // OUTRO_*) are fixed text after the prefix.
            Language.Add(prefix + "NAME", "Rasputin");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Mad Mercenary");
            Language.Add(prefix + "LORE", "They say he cannot be killed. They say a lot of things. He says nothing, flips his knife, and opens another case.");
            Language.Add(prefix + "OUTRO_FLAVOR", outroFlavor);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailure);
            Language.Add(prefix + "MASTERY_SKIN_NAME", "Alternate");

            // --- Keywords ---

            Language.Add(KeywordEmbed,
                Tokens.KeywordText("Embed",
                    $"The knife stays stuck in the enemy for <style=cIsUtility>{RasputinStaticValues.embedDuration}s</style> (up to <style=cIsUtility>{RasputinStaticValues.embedMaxStacks}</style> per enemy). "
                    + "<style=cIsDamage>Rip</style> tears embedded knives back out."));

            // The per-knife coefficient is shown as it stands. The total for a given rip depends
            // on how many knives are embedded, up to embedMaxStacks.
            Language.Add(KeywordRip,
                Tokens.KeywordText("Rip",
                    $"Tear every embedded knife out of the enemy for {Dmg(RasputinStaticValues.ripDamageCoefficientPerKnife)} per knife."));

            // The duration prints as the raw float value, so 4 shows as "4s" and 1.5 as "1.5s".
            Language.Add(KeywordFlashed,
                Tokens.KeywordText("Flashed",
                    $"Every hit against a Flashed enemy is a <style=cIsDamage>Critical Strike</style>. Lasts <style=cIsUtility>{RasputinStaticValues.flashedDuration}s</style>."));

            // Each of the three per-stack bonuses goes through Pct. For example, an
            // adrenalineDamage of 0.1 shows as "+10% damage".
            Language.Add(KeywordAdrenaline,
                Tokens.KeywordText("Adrenaline",
                    $"Each stack grants <style=cIsDamage>+{Pct(RasputinStaticValues.adrenalineDamage)} damage</style>, "
                    + $"<style=cIsDamage>+{Pct(RasputinStaticValues.adrenalineAttackSpeed)} attack speed</style> "
                    + $"and <style=cIsUtility>+{Pct(RasputinStaticValues.adrenalineMoveSpeed)} movement speed</style>. "
                    + $"Up to {RasputinStaticValues.adrenalineMaxStacks} stacks for {RasputinStaticValues.adrenalineDuration}s."));

            // Fixed text with no tuning values, so it never changes with RasputinStaticValues.
            Language.Add(KeywordUnkillable,
                Tokens.KeywordText("Unkillable", "Your health <style=cIsHealth>cannot drop below 1</style>."));

            // The tap window prints in seconds straight from kunaiTapWindow.
            Language.Add(KeywordTapFire,
                Tokens.KeywordText("Tap Fire",
                    $"The first throw after <style=cIsUtility>{RasputinStaticValues.kunaiTapWindow}s</style> without throwing is always a <style=cIsDamage>Critical Strike</style>."));

            // Shared keyword for the skills whose text lists a Case Bonus: the shuriken fan and
            // the execution.
            Language.Add(KeywordCase,
                Tokens.KeywordText("Case Bonus",
                    "This skill improves with the tier of this stage's <style=cIsUtility>Case Opening</style>."));

            // --- Passive ---

            Language.Add(prefix + "PASSIVE_NAME", "Case Opening");
            // The odds text is computed once, here, from the rare and legendary chances as they
            // stand at this moment.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", PassiveDescription());

            // --- Primary ---

            Language.Add(prefix + "PRIMARY_KARAMBIT_NAME", "Karambit");
            // Base slash and finisher coefficients come from separate static values, so the two
            // can be tuned apart.
            Language.Add(prefix + "PRIMARY_KARAMBIT_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style> Slash for {Dmg(RasputinStaticValues.karambitDamageCoefficient)}. "
                + $"Every third slash deals {Dmg(RasputinStaticValues.karambitFinisherCoefficient)} and <style=cIsDamage>Rips</style>.");

            Language.Add(prefix + "PRIMARY_KUNAI_NAME", "Kunai");
            // Plain-text "Embeds" and "Tap Fire" point to the keyword entries registered above.
            Language.Add(prefix + "PRIMARY_KUNAI_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style> Throw a kunai for {Dmg(RasputinStaticValues.kunaiDamageCoefficient)} that <style=cIsUtility>Embeds</style>. <style=cIsUtility>Tap Fire</style>.");

            // --- Secondary ---

            Language.Add(prefix + "SECONDARY_SHURIKEN_NAME", "Shuriken Fan");
            // Count and damage come from the static values. The +1 and +2 bonuses and the two
            // colors are written here as literals and do not follow RasputinCaseVariants.TierHex.
            Language.Add(prefix + "SECONDARY_SHURIKEN_DESCRIPTION",
                $"<style=cIsUtility>Agile.</style>"
                + $" Throw <style=cIsDamage>{RasputinStaticValues.shurikenCount}</style> homing shurikens for {Dmg(RasputinStaticValues.shurikenDamageCoefficient)} each. "
                + "Each one <style=cIsUtility>Embeds</style>. Holds 2 charges. "
                + "<style=cIsUtility>Case Bonus:</style> +1 shuriken at <color=#FF2626>Rare</color>, +2 at <color=#FFCC4D>Legendary</color>.");

            Language.Add(prefix + "SECONDARY_FLASHBANG_NAME", "Flashbang");
            // Range and stun duration print as raw floats with "m" and "s" added after them.
            Language.Add(prefix + "SECONDARY_FLASHBANG_DESCRIPTION",
                $"<style=cIsDamage>Stunning</style>. Throw a flashbang that pops for {Dmg(RasputinStaticValues.flashDamageCoefficient)}. "
                + $"Every enemy within <style=cIsUtility>{RasputinStaticValues.flashRange}m</style> that is <style=cIsUtility>looking at it</style> is stunned for "
                + $"<style=cIsUtility>{RasputinStaticValues.flashStunDuration}s</style> and <style=cIsDamage>Flashed</style>.");

            Language.Add(prefix + "SECONDARY_MOLOTOV_NAME", "Molotov");
            // The shatter and burn use fixed coefficients of 2.5 and 1, which show as 250% damage
            // and 100% per second. Only the pool duration comes from RasputinStaticValues.
            Language.Add(prefix + "SECONDARY_MOLOTOV_DESCRIPTION",
                $"<style=cIsDamage>Ignite</style>. Throw a molotov that shatters for {Dmg(2.5f)} "
                + $"and leaves a fire pool for <style=cIsUtility>{RasputinStaticValues.molotovPoolDuration}s</style> that deals "
                + $"{Dmg(1f)} per second.");

            // --- Utility ---

            Language.Add(prefix + "UTILITY_DASH_NAME", "Flip Dash");
            // Knife count and per-knife damage both come from the static values.
            Language.Add(prefix + "UTILITY_DASH_DESCRIPTION",
                $"Flip <style=cIsUtility>wherever you aim</style>, becoming <style=cIsUtility>invulnerable</style>, and hurl "
                + $"<style=cIsDamage>{RasputinStaticValues.dashKnifeCount}</style> homing knives at nearby enemies for {Dmg(RasputinStaticValues.dashKnifeDamageCoefficient)} each. "
                + "The knives <style=cIsUtility>Embed</style>.");

            Language.Add(prefix + "UTILITY_SMOKE_NAME", "Smoke Grenade");
            // Radius and duration come from the static values. The 50% slow is fixed text.
            Language.Add(prefix + "UTILITY_SMOKE_DESCRIPTION",
                $"Throw a smoke grenade that fills a <style=cIsUtility>{RasputinStaticValues.smokeRadius}m</style> area for <style=cIsUtility>{RasputinStaticValues.smokeDuration}s</style>. "
                + "Allies inside are <style=cIsUtility>Cloaked</style> and move faster. Enemies inside are <style=cIsDamage>slowed by 50%</style>.");

            // --- Special ---

            float[] thresholds = RasputinStaticValues.executeThreshold;

            // The execute thresholds are read at indexes 0, 1 and 2 as base, Rare and Legendary,
            // so the array needs at least three entries. For example, 0.15 shows as "15%".
            Language.Add(prefix + "SPECIAL_EXECUTION_NAME", "Butterfly Execution");
            Language.Add(prefix + "SPECIAL_EXECUTION_DESCRIPTION",
                $"Lock on to an enemy. <style=cIsUtility>Blink behind it</style>, <style=cIsDamage>Stun</style> it and slash "
                + $"<style=cIsDamage>{RasputinStaticValues.executionHits} times</style> for {Dmg(RasputinStaticValues.executionDamageCoefficient)}, then "
                + $"<style=cIsDamage>Backstab</style> for {Dmg(RasputinStaticValues.executionBackstabCoefficient)}, which <style=cIsDamage>Rips</style> and "
                + $"<style=cIsHealth>executes</style> enemies below <style=cIsHealth>{Pct(thresholds[0])}</style> health. "
                + "<style=cIsUtility>Invulnerable</style> throughout. "
                + $"<style=cIsUtility>Case Bonus:</style> executes below {Pct(thresholds[1])} at <color=#FF2626>Rare</color> and "
                + $"{Pct(thresholds[2])} at <color=#FFCC4D>Legendary</color> (half against bosses).");

            Language.Add(prefix + "SPECIAL_ROULETTE_NAME", "Russian Roulette");
            // This combines self-damage, blast and golden-round coefficients with the
            // double-or-nothing window and the Unkillable duration. Each one is formatted through
            // Pct or Dmg or printed raw in seconds.
            Language.Add(prefix + "SPECIAL_ROULETTE_DESCRIPTION",
                $"Pull the trigger <style=cIsHealth>on yourself</style>. <style=cIsUtility>Click:</style> gain <style=cIsDamage>Adrenaline</style>, reset Secondary and Utility, and go "
                + $"<style=cIsUtility>double or nothing</style> within {RasputinStaticValues.doubleOrNothingWindow}s for twice the Adrenaline. "
                + $"<style=cIsHealth>BANG:</style> take {Pct(RasputinStaticValues.rouletteSelfDamageFraction)} max health (<style=cIsUtility>Unkillable</style> {RasputinStaticValues.unkillableDuration}s) "
                + $"and <style=cIsDamage>explode</style> for {Dmg(RasputinStaticValues.rouletteBlastCoefficient)} "
                + $"(+{Pct(RasputinStaticValues.rouletteBlastPerAdrenaline)} per Adrenaline, x streak). "
                + $"<color=#FFCC4D>Legendary:</color> a golden round hits the nearest enemy for {Dmg(RasputinStaticValues.goldenRoundCoefficient)}.");

            Language.Add(prefix + "SPECIAL_C4_NAME", "C4");
            // Fuse, damage coefficient and radius all come from RasputinStaticValues.
            Language.Add(prefix + "SPECIAL_C4_DESCRIPTION",
                $"Throw a C4 charge that sticks to terrain or enemies and detonates after <style=cIsUtility>{RasputinStaticValues.c4Fuse}s</style> "
                + $"for {Dmg(RasputinStaticValues.c4DamageCoefficient)} in a <style=cIsUtility>{RasputinStaticValues.c4Radius}m</style> radius. "
                + "The blast <style=cIsDamage>Rips</style> every enemy it hits.");

            // This key, Prefix plus "masteryAchievement", must match the one RasputinUnlockables
            // passes when it creates the mastery skin unlockable. Otherwise that unlockable points
            // at an unregistered name token.
            Language.Add(Tokens.GetAchievementNameToken(prefix + "masteryAchievement"), "Rasputin: Mastery");
            Language.Add(Tokens.GetAchievementDescriptionToken(prefix + "masteryAchievement"), "As Rasputin, beat the game or obliterate on Monsoon.");
        }
    }
}

/*
 * Tuning constants for the kit. The damage coefficients multiply the attacker's damage, durations
 * are in seconds, and chances are fractions between 0 and 1. Where shown in use, ranges and radii
 * are compared against world distances and angles are in degrees. Embed applies the embed values,
 * Rip the rip values, and Flash the flash values, comparing its radius and range squared.
 */
using R2API;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinStaticValues
    {
        /// <summary>
        /// The per-victim cap applied by Embed. At 10 stacks and a coefficient of 1, a rip deals 10
        /// times the attacker's damage.
        /// </summary>
        public const int embedMaxStacks = 10;
        public const float embedDuration = 10f;
        public const float ripDamageCoefficientPerKnife = 1f;
        /// <summary>
        /// Rip hits trigger on-hit item effects at half strength.
        /// </summary>
        public const float ripProcCoefficient = 0.5f;

        public const float karambitDamageCoefficient = 2.2f;
        public const float karambitFinisherCoefficient = 3.6f;

        public const float kunaiDamageCoefficient = 1.6f;
        public const float kunaiBaseDuration = 0.45f;
        public const float kunaiTapWindow = 1f;
        public const float kunaiSpeed = 140f;

        public const int shurikenCount = 3;
        public const float shurikenDamageCoefficient = 1.6f;
        public const float shurikenSpread = 9f;

        public const float flashDamageCoefficient = 2f;
        /// <summary>
        /// Flash affects any enemy within 8 units. From 8 to 40 units an enemy must face within 80
        /// degrees of the center and have a clear line of sight.
        /// </summary>
        public const float flashBlastRadius = 8f;
        public const float flashRange = 40f;
        public const float flashFacingAngle = 80f;
        public const float flashStunDuration = 3f;
        /// <summary>
        /// Flashed outlasts the 3-second stun by one second, so the forced-crit window continues
        /// after the stun ends.
        /// </summary>
        public const float flashedDuration = 4f;
        public const float flashFuseAfterImpact = 0.6f;

        public const float molotovDamageCoefficient = 1f;
        public const float molotovPoolDuration = 7f;

        public const float dashDuration = 0.4f;
        public const float dashInitialSpeedCoefficient = 6f;
        public const float dashFinalSpeedCoefficient = 2.5f;
        public const float dashExitSpeedCoefficient = 1.3f;
        public const int dashKnifeCount = 6;
        public const float dashKnifeDamageCoefficient = 1.5f;
        public const float dashKnifeRange = 45f;

        public const float smokeRadius = 10f;
        public const float smokeDuration = 8f;

        public const int executionHits = 6;
        public const float executionDamageCoefficient = 1.5f;
        public const float executionBackstabCoefficient = 6f;
        public const float executionRange = 45f;
        public const float executionTrackAngle = 30f;
        public const float executionKeepAngle = 40f;
        public const float executionFallbackRange = 15f;
        public const float executeBossMultiplier = 0.5f;
        public const float executionStunAfter = 1f;

        /// <summary>
        /// Holds three values, 15%, 20% and 25%, so lookups must use an index from 0 to 2.
        /// </summary>
        public static readonly float[] executeThreshold = { 0.15f, 0.20f, 0.25f };

        public const int rouletteChambers = 6;
        public const int adrenalineMaxStacks = 5;
        public const float adrenalineDuration = 10f;
        public const float adrenalineDamage = 0.12f;
        public const float adrenalineAttackSpeed = 0.12f;
        public const float adrenalineMoveSpeed = 0.08f;
        public const float rouletteSelfDamageFraction = 0.25f;
        public const float unkillableDuration = 4f;
        public const float goldenRoundCoefficient = 15f;
        public const float goldenRoundRange = 60f;
        public const float rouletteBlastCoefficient = 4f;
        public const float rouletteBlastPerAdrenaline = 1.5f;
        public const float rouletteBlastRadius = 10f;
        public const float doubleOrNothingWindow = 3f;
        public const int doubleOrNothingMaxStreak = 4;

        public const float c4DamageCoefficient = 20f;
        public const float c4Radius = 14f;
        public const float c4Fuse = 3f;
        public const float caseSpinDuration = 3.2f;
        public const float caseInterval = 30f;
        public const float caseFirstDelay = 4f;
        /// <summary>
        /// Written as fractions: 0.35 is 35% and 0.1 is 10%.
        /// </summary>
        public const float rareChance = 0.35f;
        public const float legendaryChance = 0.1f;

        public const float commonAttackSpeed = 0.20f;
        public const float rareAttackSpeed = 0.30f;
        public const float rareMoveSpeed = 0.20f;
        public const float rareDamage = 0.15f;
        public const float legendaryAttackSpeed = 0.50f;
        public const float legendaryMoveSpeed = 0.30f;
    }
}

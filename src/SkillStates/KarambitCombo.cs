using EntityStates;
using RoR2;
using EvriNia.Modules.BaseStates;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    /// <summary>
    /// A three-swing combo. swingIndex 2 is the heavier hook, with more damage, force, hitstop and
    /// a longer duration.
    /// </summary>
    public class KarambitCombo : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            bool hook = swingIndex == 2;
            hitboxGroupName = "KnifeGroup";

            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = hook ? 3.6f : 2.2f;
            procCoefficient = 1f;
            pushForce = hook ? 700f : 250f;
            bonusForce = Vector3.zero;

            baseDuration = hook ? 0.9f : 0.6f;
            attackStartPercentTime = 0.2f;
            attackEndPercentTime = 0.45f;
            earlyExitPercentTime = hook ? 0.75f : 0.55f;

            hitStopDuration = hook ? 0.06f : 0.015f;
            attackRecoil = 0.5f;
            hitHopVelocity = 4f;

            swingSoundString = "HenrySwordSwing";
            hitSoundString = "";

            // Even swings use the left muzzle and odd swings the right.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = RasputinAssets.swordSwingEffect;
            hitEffectPrefab = RasputinAssets.swordHitImpactEffect;
            impactSound = RasputinAssets.swordHitSoundEvent.index;

            base.OnEnter();

            // Only the hook swing carries RasputinKit.RipType.
            if (hook)
                R2API.DamageAPI.AddModdedDamageType(attack, RasputinKit.RipType);
        }

        protected override void PlayAttackAnimation()
        {
            // Swings 0 and 1 play Slash1 and Slash2. Swing 2 plays SlashHook.
            string animState = swingIndex == 2 ? "SlashHook" : "Slash" + (1 + swingIndex);
            PlayCrossfade("Gesture, Override", animState, playbackRateParam, duration, 0.05f);
        }
    }
}

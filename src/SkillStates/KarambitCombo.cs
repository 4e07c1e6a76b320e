/*
 * Fills in the shared melee attack's settings before calling base.OnEnter. Swing indices 0 and 1
 * are quick slashes, and index 2 is a slower hook with more damage, push, hit stop and a later
 * early exit. The muzzle and animation are chosen from the index, and the hook's attack gets the
 * Rip damage type after base.OnEnter.
 */
using EntityStates;
using EvriNia.Modules.BaseStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // Three-strike melee combo: two slashes and a hook finisher that rips.
    public class KarambitCombo : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            bool hook = swingIndex == 2;
            hitboxGroupName = "KnifeGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = hook ? RasputinStaticValues.karambitFinisherCoefficient : RasputinStaticValues.karambitDamageCoefficient;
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
            // Even swings use the left muzzle and odd ones the right, so the hook (index 2) swings
            // from the left.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = RasputinAssets.swordSwingEffect;
            hitEffectPrefab = RasputinAssets.swordHitImpactEffect;
            impactSound = RasputinAssets.swordHitSoundEvent.index;
            base.OnEnter();
            if (hook) DamageAPI.AddModdedDamageType(attack, RasputinKit.RipType);
        }

        protected override void PlayAttackAnimation()
        {
            // Index 0 plays Slash1, index 1 plays Slash2 and index 2 plays SlashHook.
            string anim = swingIndex == 2 ? "SlashHook" : "Slash" + (1 + swingIndex);
            PlayCrossfade("Gesture, Override", anim, playbackRateParam, duration, 0.05f);
        }
    }
}

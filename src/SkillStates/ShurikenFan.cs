/*
 * Throws a fan of projectiles partway through the state, then returns to the main state. The
 * timing scales with attack speed. Only the authority spawns the projectiles, one per Count,
 * spread evenly around the aim direction, while every instance plays the sound.
 */
using System;
using EntityStates;
using EvriNia.Survivors.Rasputin.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    /// <summary>
    /// Secondary skill: throws a horizontal fan of star projectiles, one more per case tier.
    /// </summary>
    public class ShurikenFan : BaseSkillState
    {
        public static float baseDuration = 0.45f;
        public static float fireFraction = 0.35f;

        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Higher attack speed shortens the state: at 2.0 attack speed, 0.45 becomes 0.225
            // seconds.
            this.duration = ShurikenFan.baseDuration / this.attackSpeedStat;
            this.StartAimMode(2f, false);

            base.PlayAnimation("Gesture, Override", "ThrowShuriken", "Throw.playbackRate", this.duration * 1.4f, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Fires once at fireFraction of the duration; fired blocks a second throw.
            if (!this.fired && base.fixedAge >= this.duration * ShurikenFan.fireFraction) this.Fire();
            if (base.isAuthority && base.fixedAge >= this.duration) this.outer.SetNextStateToMain();
        }

        public static int Count(CharacterBody body)
        {
            // Max keeps a negative case tier from removing any projectiles.
            return RasputinStaticValues.shurikenCount + Mathf.Max(0, RasputinKit.CaseTier(body));
        }

        private void Fire()
        {
            this.fired = true;
            Util.PlaySound("Play_item_proc_primarySkillShuriken", this.gameObject);

            // The sound plays on every instance, but only the authority spawns projectiles.
            if (!base.isAuthority || !RasputinAssets.shurikenProjectilePrefab) return;
            Ray aimRay = this.GetAimRay();
            int count = ShurikenFan.Count(this.characterBody);
            bool crit = this.RollCrit();
            for (int i = 0; i < count; i++)
            {
                // Angles are centered on the aim: a count of 3 gives -spread, 0 and +spread, and a
                // count of 4 gives ±0.5 and ±1.5 spreads.
                float angle = (i - (count - 1) * 0.5f) * RasputinStaticValues.shurikenSpread;
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * aimRay.direction;

                FireProjectileInfo info = default(FireProjectileInfo);
                info.projectilePrefab = RasputinAssets.shurikenProjectilePrefab;
                info.position = aimRay.origin;
                info.rotation = Util.QuaternionSafeLookRotation(direction);
                info.owner = this.gameObject;
                info.damage = this.damageStat * RasputinStaticValues.shurikenDamageCoefficient;
                info.force = 150f;
                info.crit = crit;
                ProjectileManager.instance.FireProjectile(info);
            }
        }

        public override void OnExit()
        {
            // A throw that was interrupted early still fires, unless the state machine is being
            // destroyed.
            if (!this.fired && !this.outer.destroying) this.Fire();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only skill-level interrupts can cancel the wind-up before the throw.
            return this.fired ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}

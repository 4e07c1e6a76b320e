/*
 * Throws a single kunai projectile each time the state is entered. The state's length shrinks as
 * attack speed rises. The throw fires 30% of the way through, or on exit if the state is cut
 * short. On the authority, the state compares the current time with the last throw time on the
 * weapon component. If the gap reaches the tap window, the throw is a guaranteed crit.
 */
using EvriNia.Survivors.Rasputin.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public class ThrowKunai : BaseSkillState
    {
        private float duration;
        private bool fired;
        private bool tap; // first throw after a one-second pause - guaranteed crit

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed divides the base duration, so an attack speed of 2.0 halves the state
            // and every timing derived from it.
            this.duration = RasputinStaticValues.kunaiBaseDuration / this.attackSpeedStat;
            this.StartAimMode(2f, false);

            // The animation is given 1.3 times the state duration, so it keeps playing after the
            // state hands control back to main.
            base.PlayAnimation("Gesture, Override", "ThrowKunai", "Throw.playbackRate", this.duration * 1.3f, 0f);

            if (base.isAuthority)
            {
                RasputinWeaponComponent weapon = base.GetComponent<RasputinWeaponComponent>();
                if (weapon)
                {
                    // tap is only computed on the authority and stays false elsewhere. Example:
                    // with a window of 1s, a throw 0.6s after the last one is not a tap. The
                    // timestamp is updated on every throw, so rapid throws keep the crit from
                    // recurring.
                    this.tap = Time.time - weapon.lastKunaiTime >= RasputinStaticValues.kunaiTapWindow;
                    weapon.lastKunaiTime = Time.time;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The fired flag makes sure the 30% mark triggers Fire only once.
            if (!this.fired && base.fixedAge >= this.duration * 0.30f) this.Fire();
            if (base.isAuthority && base.fixedAge >= this.duration) this.outer.SetNextStateToMain();
        }

        private void Fire()
        {
            this.fired = true;
            Util.PlayAttackSpeedSound("Play_bandit2_m2_alt_throw", this.gameObject, this.attackSpeedStat);

            // The throw sound plays on every machine. The projectile is spawned only by the
            // authority, and only when the prefab is loaded.
            if (!base.isAuthority || !RasputinAssets.kunaiProjectilePrefab) return;
            Ray aimRay = this.GetAimRay();
            if (this.tap) Util.PlaySound("Play_bandit2_m1_reload_finish", this.gameObject);
            FireProjectileInfo info = default(FireProjectileInfo);
            info.projectilePrefab = RasputinAssets.kunaiProjectilePrefab;
            info.position = aimRay.origin;
            info.rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
            info.owner = this.gameObject;
            info.damage = this.damageStat * RasputinStaticValues.kunaiDamageCoefficient;
            info.force = 100f;
            info.crit = this.tap || this.RollCrit();
            ProjectileManager.instance.FireProjectile(info);
        }

        public override void OnExit()
        {
            // If the state is interrupted before the 30% mark, the kunai is still thrown, unless
            // the state machine is being destroyed.
            if (!this.fired && !this.outer.destroying) this.Fire();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the kunai leaves, only interrupts of Skill priority or higher can cut the
            // state. After the throw, any interrupt can.
            return this.fired ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}

/*
 * Provides a timed throw shared by four grenade skills. The base scales its length by attack
 * speed, plays an animation, releases one projectile at a set fraction of that time, and then
 * returns to the main state. Subclasses override only prefab, damage, sound, arc, timing or
 * animation. The projectile spawns on the authority only, though the throw sound plays on every
 * peer, and if the state ends before release OnExit throws anyway unless the state machine is
 * being destroyed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public abstract class BaseRasputinThrow : BaseSkillState
    {
        protected abstract GameObject Prefab { get; }
        protected abstract float DamageCoefficient { get; }
        protected virtual float BaseDuration => 0.45f;
        protected virtual float FireFraction => 0.5f;
        protected virtual string ThrowSound => "Play_commando_M2_grenade_throw";
        /// <summary>
        /// Added to the aim before renormalising; 0.08 lifts a level throw by roughly 4.6 degrees.
        /// </summary>
        protected virtual float UpwardBias => 0.08f;
        protected virtual float Force => 0f;

        protected virtual string AnimState => "ThrowGrenade";

        /// <summary>
        /// Fraction of the clip at which the hand lets go.
        /// </summary>
        protected virtual float AnimReleaseFraction => 0.375f;

        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Higher attack speed shortens the whole throw: at 2, 0.45 becomes 0.225 seconds.
            duration = BaseDuration / this.attackSpeedStat;
            StartAimMode(2f);
            PlayThrowAnimation();
        }

        protected virtual void PlayThrowAnimation()
        {
            // Stretches the clip so its release point meets the fire time: at attack speed 1,
            // firing is at 0.225, so the clip runs 0.225 / 0.375 = 0.6 seconds.
            PlayAnimation("Gesture, Override", AnimState, "Throw.playbackRate", duration * FireFraction / AnimReleaseFraction, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!fired && fixedAge >= duration * FireFraction)
                Fire();

            if (isAuthority && fixedAge >= duration)
                this.outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;
            Util.PlaySound(ThrowSound, this.gameObject);
            // fired is set first so the throw happens once; only the authority spawns the
            // projectile, and only if a prefab is set.
            if (!isAuthority || !Prefab) return;

            Ray aimRay = GetAimRay();
            Vector3 direction;
            Vector3 biased = aimRay.direction + (Vector3.up * UpwardBias);
            direction = biased.normalized;

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Prefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = this.gameObject,
                damage = this.damageStat * DamageCoefficient,
                force = Force,
                crit = RollCrit()
            });
        }

        public override void OnExit()
        {
            if (!fired && !outer.destroying) Fire();
            base.OnExit();
        }

        /// <summary>
        /// Before release only a PrioritySkill-or-higher state can interrupt; once thrown, any
        /// state can.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => fired ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
    }

    public class ThrowFlashbang : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.flashbangProjectilePrefab;
        protected override float DamageCoefficient => 2f;
    }

    public class ThrowMolotov : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.molotovProjectilePrefab;
        protected override float DamageCoefficient => 1f;
        protected override string ThrowSound => "Play_item_use_molotov_throw";
        protected override float UpwardBias => 0.15f;
    }

    public class ThrowSmoke : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.smokeGrenadeProjectilePrefab;
        /// <summary>
        /// Deals no damage and throws underhand with the default timing.
        /// </summary>
        protected override float DamageCoefficient => 0f;
        protected override string AnimState => "ThrowUnderhand";
    }

    public class ThrowC4 : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.c4ProjectilePrefab;
        protected override float DamageCoefficient => 20f;
        protected override string ThrowSound => "Play_item_proc_stickyBomb_activate";
        protected override float BaseDuration => 0.5f;
        /// <summary>
        /// C4 releases earlier, at 35% of a 0.5 second base, with heavy knockback force.
        /// </summary>
        protected override float FireFraction => 0.35f;
        protected override float Force => 2000f;

        protected override void PlayThrowAnimation()
        {
            Animator modelAnimator = GetModelAnimator();
            // Standing still on the ground plays the plant on the full-body layer; otherwise it
            // stays on the gesture layer.
            bool standing = modelAnimator && modelAnimator.GetBool("isGrounded") && !modelAnimator.GetBool("isMoving");
            string layer = standing ? "FullBody, Override" : "Gesture, Override";
            // Unlike the base, the clip lasts 1.3 times the scaled duration and is not aligned to
            // the release point.
            PlayAnimation(layer, "PlantC4", "Plant.playbackRate", BaseDuration / this.attackSpeedStat * 1.3f, 0f);
        }
    }
}

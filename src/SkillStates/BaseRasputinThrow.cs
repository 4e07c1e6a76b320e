/*
 * Runs a timed throw. On entry it works out the state length, the fire time and the pin time from
 * attack speed and the clip's frame counts. FixedUpdate then plays the pin sound once and calls
 * Fire once as each time passes. Fire plays sounds and effects on every instance, but only the
 * authority spawns the projectile, aimed at whatever the aim ray hits. Leaving the state early
 * still throws, unless the state machine is being destroyed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // Shared throw state: the pin sound plays first, then release and throw happen at the fire time.
    public abstract class BaseRasputinThrow : BaseSkillState
    {
        protected abstract GameObject Prefab { get; }
        protected abstract float DamageCoefficient { get; }

        protected virtual float BaseDuration => 0.6f;
        protected virtual float FireFraction => 0.7f;
        protected virtual string ThrowSound => "Play_commando_M2_grenade_throw";
        protected virtual string PinSound => "Play_railgunner_m2_reload_pass";
        protected virtual string ReleaseSound => "Play_bandit2_m1_reload_finish";
        protected virtual bool SpoonFlick => true;
        protected virtual float UpwardBias => 0.08f;
        protected virtual float Force => 0f;
        // Clip frame counts: total length, release frame and pin frame.
        protected virtual string AnimState => "ThrowGrenade";
        protected virtual float AnimLength => 38f;
        protected virtual float AnimRelease => 20f;
        protected virtual float AnimPin => 8f;

        private float duration;
        private float fireTime;
        private float pinTime;
        private bool fired;
        private bool pinned;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens everything: at the base values and attack speed 1, duration is
            // 0.6 and fireTime is 0.42; at attack speed 2 both halve.
            duration = BaseDuration / attackSpeedStat;
            fireTime = duration * FireFraction;
            // The pin time keeps the same ratio to the fire time as the pin frame has to the
            // release frame: 0.42 * 8 / 20 = 0.168.
            pinTime = fireTime * AnimPin / AnimRelease;
            StartAimMode(2f, false);
            PlayThrowAnimation();
        }

        // Clip length scaled so the release frame lands on the fire time.
        protected float ClipDuration => fireTime * AnimLength / AnimRelease;

        protected virtual void PlayThrowAnimation()
        {
            // With the base numbers, ClipDuration is 0.42 * 38 / 20 = 0.798 seconds, so frame 20
            // plays at 0.42.
            PlayAnimation("Gesture, Override", AnimState, "Throw.playbackRate", ClipDuration, 0f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The flags make the pin sound and Fire happen once each, since fixedAge stays past
            // both thresholds on every later tick.
            if (!pinned && fixedAge >= pinTime)
            {
                pinned = true;
                if (!string.IsNullOrEmpty(PinSound)) Util.PlaySound(PinSound, gameObject);
            }
            if (!fired && fixedAge >= fireTime) Fire();
            // Only the authority returns the machine to its main state.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        private Vector3 SpawnPoint(Ray aim)
        {
            // Spawn at the right hand when it is close to the aim origin and not behind a wall.
            Transform weapon = FindModelChild("HandR");
            if (!weapon) return aim.origin;
            Vector3 wristPoint = weapon.position;
            // A squared distance over 9 means the hand is more than 3 units from the aim origin.
            if ((wristPoint - aim.origin).sqrMagnitude > 9f) return aim.origin;
            // If world geometry lies between the aim origin and the hand, spawning at the hand
            // would put the projectile past the wall, so the aim origin is used instead.
            if (Physics.Linecast(aim.origin, wristPoint, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return aim.origin;
            return wristPoint;
        }

        private void Fire()
        {
            // This is set first so that the call from OnExit cannot throw a second time.
            fired = true;
            Util.PlaySound(ThrowSound, gameObject);
            if (!string.IsNullOrEmpty(ReleaseSound)) Util.PlaySound(ReleaseSound, gameObject);
            if (SpoonFlick && RasputinAssets.spoonFlickEffect)
                EffectManager.SimpleMuzzleFlash(RasputinAssets.spoonFlickEffect, gameObject, "HandR", false);

            // The sounds and the effect above play on every instance, but only an authority with a
            // prefab spawns the projectile.
            if (!isAuthority || !Prefab) return;
            Ray aim = GetAimRay();
            Vector3 origin = SpawnPoint(aim);

            Vector3 target;
            RaycastHit hitInfo;
            const float centerRayDistance = 300f;
            if (Physics.Raycast(aim, out hitInfo, centerRayDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                target = hitInfo.point;
            else
                target = aim.GetPoint(centerRayDistance);

            // Aim from the spawn point toward the aimed point, bumped up a touch; fall back to the aim
            // direction when the two points are too close together.
            Vector3 direction = (target - origin).sqrMagnitude > 1f ? (target - origin).normalized : aim.direction;
            // For example, a level aim of (0,0,1) plus (0,0.08,0) normalizes to about 4.6 degrees
            // above level.
            direction = (direction + Vector3.up * UpwardBias).normalized;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Prefab,
                position = origin,
                rotation = Util.QuaternionSafeLookRotation(direction),
                owner = gameObject,
                damage = damageStat * DamageCoefficient,
                force = Force,
                crit = RollCrit()
            });
        }

        public override void OnExit()
        {
            // Leaving before the fire time still throws, except while the machine is being
            // destroyed.
            if (!fired && !outer.destroying) Fire();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the throw fires, only an interrupt of PrioritySkill level or higher can end
            // the state; after that any state may.
            return fired ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }
}

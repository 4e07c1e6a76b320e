using EntityStates;
using EvriNia.Survivors.Rasputin.Components;
using EvriNia.Survivors.Rasputin;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    /// <summary>
    /// Single knife throw. A throw that comes at least 1s after the previous one is a tap, which
    /// always crits.
    /// </summary>
    public class ThrowKunai : BaseSkillState
    {
        float duration;
        bool fired;
        bool tap;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: 1.5 attack speed gives 0.3s, and the release comes at 0.09s.
            duration = 0.45f / attackSpeedStat;
            StartAimMode(2f, false);
            PlayAnimation("Gesture, Override", "ThrowKunai", "Throw.playbackRate", duration * 1.3f);

            if (base.isAuthority)
            {
                RasputinWeaponComponent weapon = GetComponent<RasputinWeaponComponent>();
                if (weapon)
                {
                    // The last throw time lives on the weapon component, so it carries across
                    // states. Without that component, tap stays false.
                    tap = Time.time - weapon.lastKunaiTime >= 1f;
                    weapon.lastKunaiTime = Time.time;
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!fired && fixedAge >= duration * 0.3f)
                Fire();

            if (base.isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        void Fire()
        {
            fired = true;
            Util.PlayAttackSpeedSound("Play_bandit2_m2_alt_throw", gameObject, attackSpeedStat);
            if (!isAuthority || !RasputinAssets.kunaiProjectilePrefab)
                return;

            Ray aim = GetAimRay();
            // tap is set only on the authority, and only the authority gets this far.
            if (tap)
                Util.PlaySound("Play_bandit2_m1_reload_finish", gameObject);

            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = RasputinAssets.kunaiProjectilePrefab,
                position = aim.origin,
                rotation = Util.QuaternionSafeLookRotation(aim.direction),
                owner = gameObject,
                damage = damageStat * 1.6f,
                force = 100f,
                crit = tap || RollCrit(),
            });
        }

        public override void OnExit()
        {
            if (!fired && !outer.destroying)
                Fire();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return fired ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}

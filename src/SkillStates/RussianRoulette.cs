using System.Linq;
using EntityStates;
using EvriNia.Survivors.Rasputin;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // M1 — six chambers, one fewer for each stacked blank. The outcome is
    // rolled on entry and resolves at triggerTime, so you don't learn which
    // outcome you'll get until that flash.
    public class RussianRoulette : BaseSkillState
    {
        // Forces the next roll; -1 = real RNG.
        public static int debugForceOutcome = -1;

        /// <summary>
        /// These codes go over the network as one byte in OnSerialize, so Roll, Resolve and
        /// OnDeserialize must agree on them.
        /// </summary>
        public const byte Blank = 0, Bang = 1, Golden = 2;

        public static float baseDuration = 0.75f;
        /// <summary>
        /// Must stay below baseDuration; otherwise the authority exits first and OnExit resolves
        /// instead.
        /// </summary>
        public static float triggerTime = 0.4f;
        public static float bangAnimDuration = 0.85f;
        public static float goldenAnimDuration = 0.8f;

        byte outcome;
        bool resolved;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority rolls. Other copies take the outcome that OnSerialize writes.
            if (isAuthority)
                outcome = Roll(characterBody);

            StartAimMode(1f, false);
            PlayAnimation("Gesture, Override", "Roulette", "Roulette.playbackRate", baseDuration);
            Util.PlaySound("Play_bandit2_R_load", gameObject);
        }

        // Each stacked Adrenaline shaves a chamber, flooring at 1 (a certain
        // shot). Stacks are cleared on any real outcome.
        public static int Chambers(CharacterBody body)
        {
            // A null body counts as zero stacks, which gives the full six chambers.
            int pity = body ? body.GetBuffCount(RasputinBuffs.adrenaline) : 0;
            // Example: 2 stacks give 4 chambers, a 1-in-4 shot. 5 or more stacks give 1 chamber, a
            // certain shot.
            return Mathf.Max(1, 6 - pity);
        }

        public static byte Roll(CharacterBody body)
        {
            // A forced value is used once and then reset, so it affects only the next roll.
            if (debugForceOutcome >= 0)
            {
                byte forced = (byte)debugForceOutcome;
                debugForceOutcome = -1;
                return forced;
            }
            // Integer Random.Range excludes its upper bound, so a 0 comes up 1 time in Chambers.
            if (Random.Range(0, Chambers(body)) != 0)
                return Blank;
            // A shot turns Golden only at case tier 2. Every other tier gets the self-wound.
            return RasputinKit.CaseTier(body) == 2 ? Golden : Bang;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // This runs on every copy, not only the authority, so sound and animation play
            // everywhere. resolved stops a second run.
            if (!resolved && fixedAge >= triggerTime)
                Resolve();

            if (base.isAuthority && fixedAge >= baseDuration)
                outer.SetNextStateToMain();
        }

        // Sounds and animation play everywhere; the buffs and damage are
        // applied on the server only.
        void Resolve()
        {
            // Set first, so later ticks and OnExit can't resolve a second time.
            resolved = true;

            if (outcome == Blank)
            {
                Util.PlaySound("Play_bandit2_m1_reload_bullet", gameObject);
                // Cooldown resets run on the authority. The Adrenaline stack is added on the
                // server below.
                if (base.isAuthority && skillLocator)
                {
                    if (skillLocator.secondary) skillLocator.secondary.Reset();
                    if (skillLocator.utility) skillLocator.utility.Reset();
                }
                if (NetworkServer.active)
                    ServerBlank();
                return;
            }

            Util.PlaySound("Play_bandit2_R_fire", gameObject);
            if (RasputinAssets.muzzleflashEffect)
                EffectManager.SimpleMuzzleFlash(RasputinAssets.muzzleflashEffect, gameObject, "RevolverMuzzle", false);

            // Any outcome that is neither Blank nor Bang takes the Golden branch, including a
            // forced value above 2.
            if (outcome == Bang)
            {
                PlayCrossfade("Gesture, Override", "RouletteBang", "Roulette.playbackRate", bangAnimDuration, 0.03f);
                if (NetworkServer.active)
                    ServerBang();
            }
            else
            {
                Animator animator = GetModelAnimator();
                // A missing animator, moving or being airborne all choose the run variant.
                bool still = animator && animator.GetBool("isGrounded") && !animator.GetBool("isMoving");
                PlayCrossfade("Gesture, Override", still ? "RouletteGolden" : "RouletteGoldenRun",
                    "Roulette.playbackRate", goldenAnimDuration, 0.03f);
                if (NetworkServer.active)
                    ServerGolden();
            }
        }

        void ServerBlank()
        {
            // Adrenaline — each blank adds a stack (capped at 5) and refreshes
            // the whole stack's duration.
            int before = Mathf.Min(characterBody.GetBuffCount(RasputinBuffs.adrenaline) + 1, 5);
            // Clearing and re-adding gives every stack a fresh 10s. Example: 2 stacks plus a blank
            // make 3 stacks of 10s, and 5 stays at 5.
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);
            for (int i = 0; i < before; i++)
                characterBody.AddTimedBuff(RasputinBuffs.adrenaline, 10f);
        }

        void ServerBang()
        {
            // Unkillable for a moment, then he shoots himself for a quarter of
            // his full health.
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);
            // Added before the self-hit, so it is already active when the damage lands.
            characterBody.AddTimedBuff(RasputinBuffs.unkillable, 4f);
            HealthComponent health = characterBody.healthComponent;
            if (!health)
                return;
            // Example: 1000 full combined health takes 250. NonLethal stops it from killing. The
            // two bypass flags keep the full quarter, and zero proc coefficient triggers no on-hit
            // items.
            health.TakeDamage(new DamageInfo
            {
                attacker = null,
                inflictor = gameObject,
                damage = health.fullCombinedHealth * 0.25f,
                crit = false,
                procCoefficient = 0f,
                position = characterBody.corePosition,
                force = Vector3.zero,
                damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.BypassOneShotProtection,
                damageColorIndex = DamageColorIndex.Default,
            });
        }

        // Golden outcome: one heavy hit on the aimed or nearest enemy.
        void ServerGolden()
        {
            // Consumes Adrenaline on the way out — the bullet is the payoff.
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);
            // Look-cone first so faced-away enemies aren't what he shoots; the
            // nearest-target search is the fallback.
            HurtBox target = RasputinTargeting.AimedEnemy(characterBody, GetAimRay(), 60f, 30f);
            if (!target)
                target = RasputinTargeting.NearbyEnemies(characterBody, characterBody.corePosition, 60f, 1).FirstOrDefault();
            // With no target nothing is hit, but Adrenaline was already cleared.
            if (!target || !target.healthComponent)
                return;

            // One 15x hit, plus tracer and impact effects.
            Vector3 impactPosition = target.transform.position;
            // Example: 12 damage stat deals 180 before crit. The force pushes the target away from
            // his core.
            DamageInfo info = new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = damageStat * 15f,
                crit = RollCrit(),
                procCoefficient = 1f,
                position = impactPosition,
                force = (impactPosition - characterBody.corePosition).normalized * 2000f,
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = DamageColorIndex.Default,
            };
            target.healthComponent.TakeDamage(info);
            // TakeDamage alone does not run on-hit item procs, so these two calls fire them.
            GlobalEventManager.instance.OnHitEnemy(info, target.healthComponent.gameObject);
            GlobalEventManager.instance.OnHitAll(info, target.healthComponent.gameObject);
            if (RasputinAssets.goldenTracerEffect)
                EffectManager.SpawnEffect(RasputinAssets.goldenTracerEffect,
                    new EffectData { origin = impactPosition, start = characterBody.corePosition }, true);
            if (RasputinAssets.executeEffect)
                EffectManager.SpawnEffect(RasputinAssets.executeEffect,
                    new EffectData { origin = impactPosition, scale = 1f }, true);
        }

        public override void OnExit()
        {
            // Interrupted before the trigger: resolve anyway.
            if (!resolved && !outer.destroying)
                Resolve();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the trigger, only PrioritySkill or higher can cut in. After it, anything can.
            return resolved ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Outcome is the only extra state sent. resolved is rebuilt from fixedAge on each
            // copy.
            writer.Write(outcome);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // Must read the same type, in the same order, that OnSerialize writes.
            outcome = reader.ReadByte();
        }
    }

    // Q — shuriken fan at 3 / 4 / 5 by case tier, a fixed 9deg spread around
    // wherever the camera's pointed.
    public class ShurikenFan : BaseSkillState
    {
        public static float baseDuration = 0.45f;
        public static float fireFraction = 0.35f;

        float duration;
        bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: 2.0 attack speed gives 0.225s, and the fan is released at about 0.079s.
            duration = baseDuration / attackSpeedStat;
            StartAimMode(2f, false);
            PlayAnimation("Gesture, Override", "ThrowShuriken", "Throw.playbackRate", duration * 1.4f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!fired && fixedAge >= duration * fireFraction)
                Fire();

            if (base.isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        public static int Count(CharacterBody body)
        {
            // Negative tiers floor to 3. Tiers 0, 1 and 2 give 3, 4 and 5.
            return 3 + Mathf.Max(0, RasputinKit.CaseTier(body));
        }

        void Fire()
        {
            fired = true;
            Util.PlaySound("Play_item_proc_primarySkillShuriken", gameObject);
            // The sound plays on every copy. Projectiles come only from the authority, so each
            // shuriken spawns once.
            if (!isAuthority || !RasputinAssets.shurikenProjectilePrefab)
                return;

            Ray aim = GetAimRay();
            int count = Count(characterBody);
            // One crit roll covers the whole fan.
            bool crit = RollCrit();
            for (int i = 0; i < count; i++)
            {
                // Offsets are centred on the aim. Example: 4 shuriken go at -13.5, -4.5, 4.5 and
                // 13.5 degrees.
                float offset = (i - (count - 1) * 0.5f) * 9f;
                // The turn is about world up, so the spread is horizontal and keeps the aim's
                // pitch.
                Vector3 direction = Quaternion.AngleAxis(offset, Vector3.up) * aim.direction;
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = RasputinAssets.shurikenProjectilePrefab,
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = damageStat * 1.6f,
                    force = 150f,
                    crit = crit,
                });
            }
        }

        public override void OnExit()
        {
            // An early exit still releases the throw, unless the state machine is being destroyed.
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

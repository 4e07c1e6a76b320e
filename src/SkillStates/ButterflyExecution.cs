/*
 * Runs a fixed-length special: the authority picks a target and teleports next to it, preferring
 * its back. For 0.95 seconds it then holds the body at that offset while seven strikes land on a
 * timer, the last a heavier backstab that rips and may execute. Target choice and movement happen
 * on the authority, and the target reaches other peers through OnSerialize/OnDeserialize.
 * Invincibility, stun and all damage run only on the server, while sounds and swing effects play
 * on every peer. FixedUpdate drives the strike schedule from fixedAge, and OnExit on the server
 * delivers any strikes not yet landed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using RoR2;
using EvriNia.Survivors.Rasputin.Components;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // Blinks behind the tracked enemy, lands a flurry of strikes ending in a backstab,
    // and executes the target if its health has dropped below the threshold.
    public class ButterflyExecution : BaseSkillState
    {
        /// <summary>
        /// Static timings in seconds, shared by every instance; the strike schedule is derived from
        /// blinkTime, flurryDuration and backstabPause, and totalDuration ends the state.
        /// </summary>
        public static float blinkTime = 0.05f;
        public static float flurryDuration = 0.6f;
        public static float backstabPause = 0.08f;
        public static float totalDuration = 0.95f;
        /// <summary>
        /// Cap, in units per second, on the velocity used to keep the attacker at its offset from
        /// the target.
        /// </summary>
        public static float maxStickSpeed = 80f;

        /// <summary>
        /// The victim, set on the authority in OnEnter and copied to other peers by serialization;
        /// ServerHit replaces it if it has died.
        /// </summary>
        private HurtBox target;
        /// <summary>
        /// Count of strikes already delivered; nextHitTime is the fixedAge at which the next one is
        /// due, and hitInterval is the gap between regular strikes.
        /// </summary>
        private int hitsDone;
        private float nextHitTime;
        private float hitInterval;
        /// <summary>
        /// Makes the arrival blink effect spawn once, on the first tick at or after blinkTime.
        /// </summary>
        private bool arrivalFx;
        /// <summary>
        /// Set by BlinkBehind; while true, FixedUpdate steers the authority toward the target's
        /// core plus stickOffset so the attacker rides along with a moving target.
        /// </summary>
        private bool stickToTarget;
        private Vector3 stickOffset;

        private static int TotalHits => 7;

        public override void OnEnter()
        {
            base.OnEnter();
            // Spreads the six regular strikes over flurryDuration: 0.6 / 6 gives strikes 0.1
            // seconds apart.
            hitInterval = flurryDuration / (TotalHits - 1);
            // The first strike falls half an interval after the blink: 0.05 + 0.05 = 0.1, so with
            // these defaults strikes land at 0.1 through 0.6 and the backstab at 0.78.
            nextHitTime = blinkTime + hitInterval * 0.5f;
            if (isAuthority)
            {
                var tracker = GetComponent<RasputinTracker>();
                target = tracker ? tracker.GetTrackingTarget() : null;
                // A dead or missing tracked target falls back to the enemy nearest the aim, within
                // 45 units and 30 degrees.
                if (!Alive(target)) target = RasputinTargeting.AimedEnemy(characterBody, GetAimRay(), RasputinStaticValues.executionRange, RasputinStaticValues.executionTrackAngle);
            }
            PlayAnimation("FullBody, Override", "Execution", "Special.playbackRate", totalDuration, 0f);
            Util.PlaySound("Play_huntress_shift_mini_blink", gameObject);
            SpawnBlinkEffect();
            if (NetworkServer.active)
            {
                // Invulnerability outlasts the state by 0.25 seconds.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, totalDuration + 0.25f);
                // Stuns the victim for the whole move plus a trailing window; Stun skips dead
                // targets and bodies that cannot be stunned.
                Stun(target, totalDuration + RasputinStaticValues.executionStunAfter);
            }
            // The teleport happens only on the authority and only with a living target; with none,
            // the swings still play where the character stands and ServerHit looks for a nearby
            // enemy.
            if (isAuthority && Alive(target)) BlinkBehind(target);
        }

        /// <summary>
        /// A destroyed HurtBox, a missing health component and a dead body all count as not alive.
        /// </summary>
        private static bool Alive(HurtBox h) => h && h.healthComponent && h.healthComponent.alive;

        /// <summary>
        /// Plays the blink effect at the attacker's core, facing its current forward; called at
        /// departure in OnEnter and again on arrival in FixedUpdate.
        /// </summary>
        private void SpawnBlinkEffect()
        {
            if (RasputinAssets.blinkEffect)
            {
                EffectManager.SpawnEffect(RasputinAssets.blinkEffect, new EffectData
                {
                    origin = characterBody ? characterBody.corePosition : transform.position,
                    rotation = Util.QuaternionSafeLookRotation(characterDirection ? characterDirection.forward : transform.forward)
                }, false);
            }
        }

        /// <summary>
        /// Moves the attacker radius + 1.6 units from the target's core along the first of four
        /// flat directions that is clear of world geometry, then records the offset used to stay
        /// attached.
        /// </summary>
        private void BlinkBehind(HurtBox hurtBox)
        {
            CharacterBody target = hurtBox.healthComponent.body;
            if (!target) return;

            Vector3 center = target.corePosition;
            // Sit on the target's back so the strike reads as from behind.
            Vector3 away = -(target.characterDirection ? target.characterDirection.forward : target.transform.forward);
            away.y = 0f;
            Vector3 approachFlat = transform.position - center;
            approachFlat.y = 0f;
            // If the target's facing is nearly vertical or absent, use the far side of the target
            // from the attacker, or, when the attacker stands directly over it, the opposite of
            // the attacker's facing.
            if (away.sqrMagnitude < 0.01f) away = approachFlat.sqrMagnitude > 0.01f ? -approachFlat : -transform.forward;
            away.Normalize();
            // Horizontal perpendicular, giving the two flank candidates.
            Vector3 right = Vector3.Cross(Vector3.up, away);

            float distance = target.radius + 1.6f;
            // Tried in order: behind, one flank, the other flank, then the attacker's own side (or
            // the front when there is no flat approach direction).
            Vector3[] candidates =
            {
                away,
                right,
                -right,
                approachFlat.sqrMagnitude > 0.01f ? approachFlat.normalized : -away
            };

            // If every direction is blocked, the last candidate is used anyway.
            Vector3 destination = center + candidates[candidates.Length - 1] * distance;
            foreach (Vector3 direction in candidates)
            {
                Vector3 probe = center + direction * distance;
                // The check runs 0.6 past the landing spot for clearance: for a target of radius 1
                // the spot is 2.6 out and the line is cast to 3.2.
                if (!Physics.Linecast(center, probe + direction * 0.6f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    destination = probe;
                    break;
                }
            }

            // Keeps the gap between the transform and the core position, so the attacker's core
            // rather than its pivot lands on the chosen spot.
            Vector3 attackerOffset = transform.position - characterBody.corePosition;
            Vector3 wanted = destination + attackerOffset;
            // Against a grounded target, snap to floor found within 8 units below a point 1.5
            // above the spot, lifted by half the capsule height plus 0.05.
            if (target.characterMotor && target.characterMotor.isGrounded && characterMotor)
            {
                RaycastHit hit;
                if (Physics.Raycast(destination + Vector3.up * 1.5f, Vector3.down, out hit, 8f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    wanted = hit.point + Vector3.up * (characterMotor.capsuleHeight * 0.5f + 0.05f);
            }
            TeleportHelper.TeleportGameObject(gameObject, wanted);
            if (characterMotor) characterMotor.velocity = Vector3.zero;

            // Stored relative to the target's core so FixedUpdate can follow the target as it
            // moves.
            stickOffset = wanted - target.corePosition;
            stickToTarget = true;
        }

        private static void Stun(HurtBox hurtBox, float duration)
        {
            if (!Alive(hurtBox) || !hurtBox.healthComponent.body) return;
            SetStateOnHurt stateOnHurt = hurtBox.healthComponent.body.GetComponent<SetStateOnHurt>();
            if (stateOnHurt && stateOnHurt.canBeStunned) stateOnHurt.SetStun(duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor)
            {
                Vector3 pull = Vector3.zero;
                CharacterBody tb = Alive(target) ? target.healthComponent.body : null;
                if (isAuthority && stickToTarget && tb)
                {
                    Vector3 desired = tb.corePosition + stickOffset;
                    // Velocity that would close the gap in one tick, capped at maxStickSpeed: 2
                    // units off at a 1/60 s tick asks for 120, clamped to 80.
                    pull = (desired - transform.position) / Time.fixedDeltaTime;
                    pull = Vector3.ClampMagnitude(pull, maxStickSpeed);
                }
                // Velocity is overwritten every tick; off the authority or without a living target
                // it is set to zero.
                characterMotor.velocity = pull;
            }
            // Turns to face the target on the horizontal plane, skipping when nearly on top of it
            // so no zero-length direction is normalised.
            if (target && characterDirection)
            {
                Vector3 flatToTarget = target.transform.position - transform.position;
                flatToTarget.y = 0f;
                if (flatToTarget.sqrMagnitude > 0.01f) characterDirection.forward = flatToTarget.normalized;
            }
            if (!arrivalFx && fixedAge >= blinkTime)
            {
                arrivalFx = true;
                SpawnBlinkEffect();
            }
            // A loop rather than an if, so a long tick that passes several due times delivers each
            // owed strike in order.
            while (hitsDone < TotalHits && fixedAge >= nextHitTime)
            {
                // The seventh and last strike is the backstab.
                bool backstab = hitsDone == TotalHits - 1;
                Slash(backstab);
                hitsDone++;
                // After the sixth strike the wait grows by backstabPause: 0.6 + 0.1 + 0.08 = 0.78
                // for the backstab.
                nextHitTime += hitsDone == TotalHits - 1 ? hitInterval + backstabPause : hitInterval;
            }
            if (isAuthority && fixedAge >= totalDuration) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Runs on every peer: sound and swing effect are local, with left and right muzzles
        /// alternating by strike count, while damage is dealt only on the server.
        /// </summary>
        private void Slash(bool backstab)
        {
            Util.PlaySound(backstab ? "Play_merc_m1_hard_swing" : "HenrySwordSwing", gameObject);
            if (RasputinAssets.swordSwingEffect) EffectManager.SimpleMuzzleFlash(RasputinAssets.swordSwingEffect, gameObject, (hitsDone % 2 == 0) ? "SwingLeft" : "SwingRight", false);
            if (NetworkServer.active) ServerHit(backstab);
        }

        /// <summary>
        /// Deals one strike to the target; the backstab adds knockback, rips, and can finish a
        /// weakened enemy with an execute hit.
        /// </summary>
        private void ServerHit(bool backstab)
        {
            // If the execution target is already gone, re-acquire the nearest living enemy.
            if (!Alive(target))
            {
                // Searches 12 units around the attacker for one enemy, and the new choice becomes
                // target for later strikes.
                target = RasputinTargeting.NearbyEnemies(characterBody, characterBody.corePosition, 12f, 1).FirstOrDefault();
                if (!Alive(target)) return;
            }
            HealthComponent hc = target.healthComponent;
            CharacterBody body = hc.body;
            Vector3 hitPosition = target.transform.position;
            // Pushes the victim away on the backstab and, negated, orients the impact effect back
            // toward the attacker.
            Vector3 awayFromAttacker = (hitPosition - characterBody.corePosition).normalized;
            // Each strike rolls its own crit; the backstab's roll is also passed to Rip.
            bool crit = RollCrit();
            DamageInfo info = new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = damageStat * (backstab ? RasputinStaticValues.executionBackstabCoefficient : RasputinStaticValues.executionDamageCoefficient),
                crit = crit,
                procCoefficient = backstab ? 1f : 0.7f,
                position = hitPosition,
                force = backstab ? awayFromAttacker * 1500f : Vector3.zero,
                damageType = new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special),
                damageColorIndex = DamageColorIndex.Default
            };
            hc.TakeDamage(info);

            // Raises both global hit events for this damage, so on-hit effects respond using the
            // procCoefficient set above.
            GlobalEventManager.instance.OnHitEnemy(info, hc.gameObject);
            GlobalEventManager.instance.OnHitAll(info, hc.gameObject);

            if (RasputinAssets.swordHitImpactEffect)
                EffectManager.SimpleImpactEffect(RasputinAssets.swordHitImpactEffect, hitPosition, -awayFromAttacker, true);
            if (RasputinAssets.swordHitSoundEvent)
                EffectManager.SimpleSoundEffect(RasputinAssets.swordHitSoundEvent.index, hitPosition, true);

            // Only the backstab continues, and only if the victim's body still exists.
            if (!backstab || !body) return;

            // Rip is applied before the execute check, including when the strike has just killed
            // the victim.
            RasputinKit.Rip(body, characterBody, crit, DamageSource.Special);
            if (!hc.alive) return;

            // The attacker's case tier is clamped to 0 through 2, so it indexes within the first
            // three threshold entries.
            int tier = Mathf.Clamp(RasputinKit.CaseTier(characterBody), 0, 2);
            float threshold = RasputinStaticValues.executeThreshold[tier];
            // Bosses and champions have their threshold scaled: for instance an entry of 0.2 with
            // a multiplier of 0.5 executes them at 10%.
            if (body.isBoss || body.isChampion) threshold *= RasputinStaticValues.executeBossMultiplier;

            // Inclusive comparison, so a victim exactly at the threshold is executed.
            if (hc.combinedHealthFraction <= threshold)
            {
                // Sized at twice the victim's full combined health plus its barrier and ignoring
                // armor and block, with no crit and zero proc coefficient; no hit events are
                // raised for it.
                DamageInfo executeHit = new DamageInfo
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    damage = hc.fullCombinedHealth * 2f + hc.barrier,
                    crit = false,
                    procCoefficient = 0f,
                    position = hitPosition,
                    force = Vector3.zero,
                    damageType = new DamageTypeCombo(DamageType.BypassArmor | DamageType.BleedOnHit | DamageType.BypassBlock, DamageTypeExtended.Generic, DamageSource.Special),
                    damageColorIndex = DamageColorIndex.Heal
                };
                hc.TakeDamage(executeHit);
                if (RasputinAssets.executeEffect)
                    EffectManager.SpawnEffect(RasputinAssets.executeEffect, new EffectData { origin = hitPosition, scale = body.radius }, true);
            }
        }

        public override void OnExit()
        {
            // When the state ends early on the server, remaining strikes land at once, the last as
            // the backstab; skipped if the state machine is being destroyed or the attacker is
            // dead.
            if (NetworkServer.active && !outer.destroying && characterBody && characterBody.healthComponent && characterBody.healthComponent.alive)
            {
                while (hitsDone < TotalHits)
                {
                    ServerHit(hitsDone == TotalHits - 1);
                    hitsDone++;
                }
            }
            // The authority leaves with a small upward hop of 6 units per second, replacing the
            // stick velocity.
            if (isAuthority && characterMotor) characterMotor.velocity = Vector3.up * 6f;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a Death-priority state can interrupt the execution.
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Sends the target so non-authority peers, including the server, face and strike the
            // same victim.
            writer.Write(HurtBoxReference.FromHurtBox(target));
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadHurtBoxReference().ResolveHurtBox();
        }
    }
}

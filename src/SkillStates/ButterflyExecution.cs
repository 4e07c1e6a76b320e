using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EvriNia.Survivors.Rasputin.Components;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    /// <summary>
    /// Blinks behind a target, lands seven slashes and ends with a backstab that can execute a
    /// weakened enemy.
    /// </summary>
    public class ButterflyExecution : BaseSkillState
    {
        public static float blinkTime = 0.12f;
        public static float flurryDuration = 0.85f;
        public static float backstabPause = 0.12f;
        public static float totalDuration = 1.30f;
        private static int TotalHits => 7;

        private HurtBox target;
        private int hitsDone;
        private float nextHitTime;
        private float hitInterval;
        private bool arrivalFx;

        public override void OnEnter()
        {
            base.OnEnter();
            // With the defaults, six gaps over 0.85s make hitInterval about 0.142s.
            hitInterval = flurryDuration / (TotalHits - 1);
            // The first hit lands half an interval after the blink, at about 0.191s.
            nextHitTime = blinkTime + hitInterval * 0.5f;

            // Only the authority picks the target. Others receive it through OnSerialize and
            // OnDeserialize.
            if (isAuthority)
            {
                var tracker = GetComponent<RasputinTracker>();
                target = tracker ? tracker.GetTrackingTarget() : null;
                // If the tracked target is missing or dead, the enemy under the aim is used
                // instead.
                if (!Alive(target))
                    target = RasputinTargeting.AimedEnemy(this.characterBody, GetAimRay(), 45f, 30f);
            }

            PlayAnimation("FullBody, Override", "Execution", "Special.playbackRate", totalDuration, 0f);
            Util.PlaySound("Play_huntress_shift_mini_blink", this.gameObject);
            SpawnBlinkEffect();

            // The buff lasts 0.25s past totalDuration so it is still active when the state ends.
            if (NetworkServer.active)
                this.characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, totalDuration + 0.25f);

            if (isAuthority && Alive(target))
                BlinkBehind(target);
        }

        private static bool Alive(HurtBox h) => h && h.healthComponent && h.healthComponent.alive;

        private void SpawnBlinkEffect()
        {
            if (RasputinAssets.blinkEffect)
                EffectManager.SpawnEffect(RasputinAssets.blinkEffect, new EffectData
                {
                    origin = this.characterBody ? this.characterBody.corePosition : this.transform.position,
                    rotation = Util.QuaternionSafeLookRotation(this.characterDirection ? this.characterDirection.forward : this.transform.forward)
                }, false);
        }

        private void BlinkBehind(HurtBox hurtBox)
        {
            var enemyBody = hurtBox.healthComponent.body;
            if (!enemyBody) return;

            Vector3 enemyPos = enemyBody.corePosition;

            // Behind means opposite the enemy's facing, kept horizontal.
            Vector3 back = -(enemyBody.characterDirection ? enemyBody.characterDirection.forward : enemyBody.transform.forward);
            back.y = 0f;
            Vector3 toMe = this.transform.position - enemyPos;
            toMe.y = 0f;
            // If the enemy faces straight up or down, use the far side of the enemy from us. If we
            // are directly above it, use our own back direction.
            if (back.sqrMagnitude < 0.01f)
                back = toMe.sqrMagnitude > 0.01f ? -toMe : -this.transform.forward;
            back.Normalize();

            Vector3 side = Vector3.Cross(Vector3.up, back);
            float distance = enemyBody.radius + 1.6f;
            // Spots are tried in order: behind, either side, then our own side. The last one is
            // kept if every spot is blocked.
            Vector3[] angles = { back, side, -side, toMe.sqrMagnitude > 0.01f ? toMe.normalized : -back };

            Vector3 best = enemyPos + angles[angles.Length - 1] * distance;
            foreach (Vector3 a in angles)
            {
                Vector3 candidate = enemyPos + a * distance;
                // The line runs 0.6 past the spot so there is clearance beyond it.
                if (!Physics.Linecast(enemyPos, candidate + (a * 0.6f), LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    best = candidate;
                    break;
                }
            }

            // best is a core position, so add our transform-to-core offset to turn it into a
            // transform position.
            Vector3 estimatedDestination = best + (this.transform.position - this.characterBody.corePosition);
            Vector3 finalPosition = estimatedDestination;

            var enemyMotor = enemyBody ? enemyBody.characterMotor : null;
            var stepUpMotor = this.characterMotor;
            // Snap to the floor only when the enemy is grounded. Cast down from 1.5 above the spot
            // over 8 units, then put the capsule half its height plus 0.05 above the hit.
            if (enemyMotor && enemyMotor.isGrounded && stepUpMotor &&
                Physics.Raycast(best + Vector3.up * 1.5f, Vector3.down, out RaycastHit hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                finalPosition = hit.point + Vector3.up * (stepUpMotor.capsuleHeight * 0.5f + 0.05f);

            TeleportHelper.TeleportGameObject(this.gameObject, finalPosition);

            // Clear momentum so the body does not slide off the arrival point.
            if (this.characterMotor)
                this.characterMotor.velocity = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Hold the body in place for the whole flurry.
            if (this.characterMotor)
                this.characterMotor.velocity = Vector3.zero;

            if (target && this.characterDirection)
            {
                Vector3 toTarget = target.transform.position - this.transform.position;
                toTarget.y = 0f;
                if (toTarget.sqrMagnitude > 0.01f)
                    this.characterDirection.forward = toTarget.normalized;
            }

            // The second blink effect marks the arrival at blinkTime.
            if (!arrivalFx && fixedAge >= blinkTime)
            {
                arrivalFx = true;
                SpawnBlinkEffect();
            }

            // A while loop so a long tick still delivers every hit that is due. The gap before the
            // backstab adds backstabPause. Hits land at about 0.19, 0.33, 0.47, 0.62, 0.76 and
            // 0.90s, and the backstab at about 1.16s.
            while (hitsDone < TotalHits && fixedAge >= nextHitTime)
            {
                bool backstab = hitsDone == TotalHits - 1;
                Slash(backstab);
                hitsDone++;
                nextHitTime += hitsDone == TotalHits - 1 ? hitInterval + backstabPause : hitInterval;
            }

            if (isAuthority && fixedAge >= totalDuration)
                this.outer.SetNextStateToMain();
        }

        /// <summary>
        /// Sound and effects play on every peer. Only the server deals damage.
        /// </summary>
        private void Slash(bool backstab)
        {
            Util.PlaySound(backstab ? "Play_merc_m1_hard_swing" : "HenrySwordSwing", this.gameObject);
            if (RasputinAssets.swordSwingEffect)
                EffectManager.SimpleMuzzleFlash(RasputinAssets.swordSwingEffect, this.gameObject, hitsDone % 2 == 0 ? "SwingLeft" : "SwingRight", false);
            if (NetworkServer.active)
                ServerHit(backstab);
        }

        private void ServerHit(bool backstab)
        {
            // If the target died mid-flurry, the server retargets the nearest enemy within 12
            // units. If none is found, the hit is skipped.
            if (!Alive(target))
            {
                target = System.Linq.Enumerable.FirstOrDefault(RasputinTargeting.NearbyEnemies(this.characterBody, this.characterBody.corePosition, 12f, 1));
                if (!Alive(target)) return;
            }

            var healthComponent = target.healthComponent;
            CharacterBody body = healthComponent.body;
            Vector3 hitPoint = target.transform.position;
            Vector3 dirOut = (hitPoint - this.characterBody.corePosition).normalized;
            bool crit = RollCrit();

            var info = new DamageInfo
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                damage = damageStat * (backstab ? 6.0f : 1.5f),
                crit = crit,
                procCoefficient = backstab ? 1f : 0.7f,
                position = hitPoint,
                force = dirOut * (backstab ? 1500f : 100f),
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = DamageColorIndex.Default
            };
            healthComponent.TakeDamage(info);
            // Raise the on-hit events next to TakeDamage so on-hit effects also fire for this hit.
            GlobalEventManager.instance.OnHitEnemy(info, healthComponent.gameObject);
            GlobalEventManager.instance.OnHitAll(info, healthComponent.gameObject);

            if (RasputinAssets.swordHitImpactEffect)
                EffectManager.SimpleImpactEffect(RasputinAssets.swordHitImpactEffect, hitPoint, -dirOut, true);
            if (RasputinAssets.swordHitSoundEvent)
                EffectManager.SimpleSoundEffect(RasputinAssets.swordHitSoundEvent.index, hitPoint, true);

            if (backstab && body)
            {
                // Rip is applied before the execute check, so it can lower health below the
                // threshold.
                RasputinKit.Rip(body, this.characterBody, crit, DamageSource.Special);

                if (!healthComponent.alive) return;

                // Clamped to 0..2 because it indexes executeThreshold. Bosses and champions must
                // drop to half that fraction.
                int tier = Mathf.Clamp(RasputinKit.CaseTier(this.characterBody), 0, 2);
                float threshold = RasputinStaticValues.executeThreshold[tier];
                if (body.isBoss || body.isChampion) threshold *= 0.5f;
                if (healthComponent.combinedHealthFraction > threshold) return;

                // Twice the full combined health plus barrier, with armor, block and one-shot
                // protection bypassed, so the target dies. A proc coefficient of 0 keeps this hit
                // from triggering procs.
                var execute = new DamageInfo
                {
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    damage = healthComponent.fullCombinedHealth * 2f + healthComponent.barrier,
                    crit = false,
                    procCoefficient = 0f,
                    position = hitPoint,
                    force = Vector3.zero,
                    damageType = new DamageTypeCombo((DamageTypeCombo)(DamageType.BypassArmor | DamageType.BypassOneShotProtection | DamageType.BypassBlock), DamageTypeExtended.Generic, DamageSource.Special),
                    damageColorIndex = DamageColorIndex.Void
                };
                healthComponent.TakeDamage(execute);
                if (RasputinAssets.executeEffect)
                    EffectManager.SpawnEffect(RasputinAssets.executeEffect, new EffectData { origin = hitPoint, scale = body.radius }, true);
            }
        }

        public override void OnExit()
        {
            // If the state ends early while the user is alive, the server lands the remaining hits
            // at once. The last of them is still the backstab.
            if (NetworkServer.active && !this.outer.destroying && this.characterBody && this.characterBody.healthComponent && this.characterBody.healthComponent.alive)
            {
                while (hitsDone < TotalHits)
                {
                    ServerHit(hitsDone == TotalHits - 1);
                    hitsDone++;
                }
            }
            // A small upward pop on leaving the flurry.
            if (isAuthority && this.characterMotor) this.characterMotor.velocity = Vector3.up * 6f;
            base.OnExit();
        }

        /// <summary>
        /// Only a Death-priority interrupt can end the flurry early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The target is sent so that every peer strikes the same enemy.
            writer.Write(HurtBoxReference.FromHurtBox(target));
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            target = reader.ReadHurtBoxReference().ResolveHurtBox();
        }
    }
}

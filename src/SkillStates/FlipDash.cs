/*
 * Performs a short dash whose direction is fixed at the start by the authority, sent to other
 * peers through serialization, and re-applied as velocity every tick. Its speed eases from an
 * initial to a final multiple of move speed over dashDuration. On entry the body gains fall-damage
 * immunity if it lacked it, and the server adds an armor buff and brief invincibility. At 0.14
 * seconds the authority fires knife projectiles toward nearby enemies, or evenly around the body
 * if none. On exit the FOV override is cleared, a carry-over velocity is set, and any fall
 * immunity this state added is removed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public class FlipDash : BaseSkillState
    {
        /// <summary>
        /// Starting camera FOV taken from the Commando dodge; FixedUpdate eases it toward 60 over
        /// the dash.
        /// </summary>
        public static float dodgeFOV = EntityStates.Commando.DodgeState.dodgeFOV;

        /// <summary>
        /// Static and shared by all instances: a direction set here is used by the next dash that
        /// computes one and then cleared; debugNoKnives suppresses the knife spawn.
        /// </summary>
        public static Vector3? debugDirectionOverride;
        public static bool debugNoKnives;

        private Vector3 dashDirection;
        private float dashSpeed;
        private bool threw;
        /// <summary>
        /// Records whether this state set IgnoreFallDamage, so OnExit clears only a flag it added
        /// and leaves immunity from other sources in place.
        /// </summary>
        private bool addedFallImmunity;

        public override void OnEnter()
        {
            base.OnEnter();
            // Direction is chosen only on the authority; other peers receive it in OnDeserialize.
            if (isAuthority) dashDirection = ComputeDirection();

            if (characterBody && (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallImmunity = true;
            }

            RecalculateSpeed();
            ApplyVelocity();

            // Dashes climbing steeper than about 20 degrees (y above 0.35) use the flip animation.
            bool upward = dashDirection.y > 0.35f;
            PlayAnimation("FullBody, Override", upward ? "FlipUp" : "Dash", "Dash.playbackRate", 0.6f, 0f);
            Util.PlaySound("HenryRoll", gameObject);

            if (NetworkServer.active)
            {
                // Armor lasts a fixed 1.2 seconds, while invincibility covers only dashDuration.
                characterBody.AddTimedBuff(RasputinBuffs.armorBuff, 1.2f);
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, RasputinStaticValues.dashDuration);
            }
        }

        private Vector3 ComputeDirection()
        {
            // A one-shot override direction is consumed when set.
            if (debugDirectionOverride.HasValue)
            {
                Vector3 forced = debugDirectionOverride.Value.normalized;
                debugDirectionOverride = null;
                return forced;
            }

            // Each input falls back to the transform's forward or to zero when its component is
            // absent.
            Vector3 aimDirection = inputBank ? inputBank.aimDirection : transform.forward;
            Vector3 moveVector = inputBank ? inputBank.moveVector : Vector3.zero;
            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            bool grounded = characterMotor && characterMotor.isGrounded;
            return DashDirection(aimDirection, moveVector, facing, grounded);
        }

        // No movement input dashes along the aim; otherwise the dash follows the movement input horizontally,
        // takes its height from the aim scaled by how far forward the input points, and stays level when grounded.
        public static Vector3 DashDirection(Vector3 aim, Vector3 move, Vector3 fallbackForward, bool grounded)
        {
            // A zero-length aim is replaced by the fallback facing before normalising.
            if (aim.sqrMagnitude < 1e-6f) aim = fallbackForward;
            aim.Normalize();
            // W is the flattened aim; if the aim is straight up or down it comes from the fallback
            // facing, and failing that, world forward.
            Vector3 W = new Vector3(aim.x, 0f, aim.z);
            if (W.sqrMagnitude < 1e-4f) W = new Vector3(fallbackForward.x, 0f, fallbackForward.z);
            if (W.sqrMagnitude < 1e-4f) W = Vector3.forward;
            W.Normalize();

            move.y = 0f;
            Vector3 D;
            if (move.sqrMagnitude < 0.01f)
            {
                D = aim;
            }
            else
            {
                Vector3 moveFlat = move.normalized;
                float aimY = Mathf.Clamp(aim.y, -1f, 1f);
                float planarScale = Mathf.Sqrt(Mathf.Max(0f, 1f - aimY * aimY));
                float blend = Vector3.Dot(moveFlat, W);
                // Maps the dot of input and flattened aim onto 0..1 from a base of 0.35: forward
                // input keeps all of the aim's height, sideways keeps 35%, and past a dot of about
                // -0.54 the dash stays level.
                float forwardBias = Mathf.Clamp01(0.35f + 0.65f * blend);
                float heightScale = aimY * forwardBias;
                // Example: aim 30 degrees up (aimY 0.5, planarScale 0.866) with input straight
                // forward gives height 0.5, so the dash matches the aim; input straight sideways
                // gives 0.175 before normalising.
                D = (moveFlat * planarScale + Vector3.up * heightScale).normalized;
            }

            // On the ground a downward result is flattened; if nothing is left (straight down),
            // the flattened aim W is used.
            if (grounded && D.y < 0f)
            {
                D.y = 0f;
                if (D.sqrMagnitude < 0.01f) D = W;
                D.Normalize();
            }
            return D;
        }

        private void RecalculateSpeed()
        {
            // Mathf.Lerp clamps its fraction, so once fixedAge passes dashDuration the speed holds
            // at the final coefficient.
            dashSpeed = moveSpeedStat * Mathf.Lerp(RasputinStaticValues.dashInitialSpeedCoefficient, RasputinStaticValues.dashFinalSpeedCoefficient, fixedAge / RasputinStaticValues.dashDuration);
        }

        private void ApplyVelocity()
        {
            // Without a direction the motor's velocity is left unchanged.
            if (!characterMotor || dashDirection == Vector3.zero) return;
            // An upward dash has to leave the ground, or the ground snap eats the vertical speed.
            if (dashDirection.y > 0.05f) characterMotor.Motor.ForceUnground(0.1f);
            // Replaces the motor's velocity outright with the eased speed along the fixed
            // direction.
            characterMotor.velocity = dashDirection * dashSpeed;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            RecalculateSpeed();

            // Faces the flat dash direction; a nearly vertical dash leaves facing unchanged.
            if (characterDirection && dashDirection != Vector3.zero)
            {
                Vector3 flatDirection = new Vector3(dashDirection.x, 0f, dashDirection.z);
                if (flatDirection.sqrMagnitude > 0.01f) characterDirection.forward = flatDirection.normalized;
            }

            if (cameraTargetParams)
                cameraTargetParams.fovOverride = Mathf.Lerp(dodgeFOV, 60f, fixedAge / RasputinStaticValues.dashDuration);

            ApplyVelocity();

            // Fires once at 0.14 seconds; threw is set on every peer, so the swing sound plays
            // once everywhere.
            if (!threw && fixedAge >= 0.14f) ThrowKnives();

            if (isAuthority && fixedAge >= RasputinStaticValues.dashDuration) outer.SetNextStateToMain();
        }

        private void ThrowKnives()
        {
            threw = true;
            Util.PlaySound("HenrySwordSwing", gameObject);

            // Only the authority spawns knives, and not at all without a prefab or when
            // debugNoKnives is set.
            if (!isAuthority || !RasputinAssets.dashKnifeProjectilePrefab || debugNoKnives) return;

            Vector3 origin = characterBody.corePosition + Vector3.up * 0.4f;
            int knivesToThrow = RasputinStaticValues.dashKnifeCount;
            // Up to knivesToThrow enemies within dashKnifeRange; knives cycle through them with i
            // % nearby.Count.
            var nearby = RasputinTargeting.NearbyEnemies(characterBody, origin, RasputinStaticValues.dashKnifeRange, knivesToThrow);
            // One crit roll is shared by every knife of the throw.
            bool crit = RollCrit();
            for (int i = 0; i < knivesToThrow; i++)
            {
                HurtBox target = nearby.Count > 0 ? nearby[i % nearby.Count] : null;
                Vector3 direction;
                if (target)
                {
                    direction = (target.transform.position - origin).normalized;
                    // Integer division gives the pass, spreading repeat knives by 12 degrees steps
                    // centred on each target: one enemy takes -30 to 30, three take -6 and 6.
                    direction = Quaternion.AngleAxis((i / nearby.Count - (knivesToThrow - 1 - i % nearby.Count) / nearby.Count * 0.5f) * 12f, Vector3.up) * direction;
                }
                else
                {
                    // With no enemies the knives fan evenly around the body: four knives go out at
                    // 0, 90, 180 and 270 degrees of yaw.
                    direction = Quaternion.Euler(0f, (i * 360f) / knivesToThrow, 0f) * Vector3.forward;
                }

                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = RasputinAssets.dashKnifeProjectilePrefab,
                    position = origin,
                    rotation = Util.QuaternionSafeLookRotation(direction),
                    owner = gameObject,
                    damage = damageStat * RasputinStaticValues.dashKnifeDamageCoefficient,
                    force = 150f,
                    crit = crit,
                    target = target ? target.gameObject : null
                });
            }
        }

        public override void OnExit()
        {
            // -1 removes the FOV override.
            if (cameraTargetParams) cameraTargetParams.fovOverride = -1f;
            if (isAuthority && characterMotor && dashDirection != Vector3.zero)
            {
                // The authority leaves moving along the same direction at dashExitSpeedCoefficient
                // times move speed.
                characterMotor.velocity = dashDirection * moveSpeedStat * RasputinStaticValues.dashExitSpeedCoefficient;
            }
            if (addedFallImmunity && characterBody)
                characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
            if (characterMotor) characterMotor.disableAirControlUntilCollision = false;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only a Death-priority state can interrupt the dash.
            return InterruptPriority.Death;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Carries the authority's chosen direction to other peers, which never compute one
            // themselves.
            writer.Write(dashDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            dashDirection = reader.ReadVector3();
        }
    }
}

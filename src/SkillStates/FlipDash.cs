using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    /// <summary>
    /// A short dash along a blend of aim and move input that throws homing knives partway through.
    /// </summary>
    public class FlipDash : BaseSkillState
    {
        public static float dodgeFOV = global::EntityStates.Commando.DodgeState.dodgeFOV;
        /// <summary>
        /// The override applies to a single dash and is then cleared.
        /// </summary>
        public static Vector3? debugDirectionOverride;
        public static bool debugNoKnives;

        private Vector3 dashDirection;
        private float dashSpeed;
        private bool threw;
        private bool addedFallImmunity;

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority computes the direction. Other peers get it through serialization.
            if (isAuthority) dashDirection = ComputeDirection();
            // Remember whether we set the flag, so OnExit removes only what this state added.
            if (this.characterBody && (this.characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallImmunity = true;
            }
            RecalculateSpeed();
            ApplyVelocity();
            bool upward = dashDirection.y > 0.35f;
            PlayAnimation("FullBody, Override", upward ? "FlipUp" : "Dash", "Dash.playbackRate", 0.6f, 0f);
            Util.PlaySound("HenryRoll", this.gameObject);
            if (NetworkServer.active)
            {
                this.characterBody.AddTimedBuff(RasputinBuffs.armorBuff, 1.2f);
                this.characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, 0.4f);
            }
        }

        private Vector3 ComputeDirection()
        {
            if (debugDirectionOverride.HasValue)
            {
                Vector3 forced = debugDirectionOverride.Value.normalized;
                debugDirectionOverride = null;
                return forced;
            }
            Vector3 aim = this.inputBank ? this.inputBank.aimDirection : this.transform.forward;
            Vector3 move = this.inputBank ? this.inputBank.moveVector : Vector3.zero;
            Vector3 fallback = this.characterDirection ? this.characterDirection.forward : this.transform.forward;
            bool grounded = this.characterMotor && this.characterMotor.isGrounded;
            return DashDirection(aim, move, fallback, grounded);
        }

        /// <summary>
        /// With no move input, dash along the aim. With input, the horizontal part follows the move
        /// direction, scaled by the aim's horizontal length. Pitch is kept in proportion to how
        /// closely the move matches the aim, from 35% up to 100%. For example, aim.y 0.5 with a
        /// sideways move gives a horizontal part of 0.866 and a vertical part of 0.175. A backward
        /// move gives no vertical part.
        /// </summary>
        public static Vector3 DashDirection(Vector3 aim, Vector3 move, Vector3 fallbackForward, bool grounded)
        {
            if (aim.sqrMagnitude < 1e-6f) aim = fallbackForward;
            aim.Normalize();

            Vector3 flatAim = new Vector3(aim.x, 0f, aim.z);
            // These fallbacks cover aiming straight up or down.
            if (flatAim.sqrMagnitude < 0.0001f) flatAim = new Vector3(fallbackForward.x, 0f, fallbackForward.z);
            if (flatAim.sqrMagnitude < 0.0001f) flatAim = Vector3.forward;
            flatAim.Normalize();

            move.y = 0f;
            Vector3 direction;
            if (move.sqrMagnitude < 0.01f)
            {
                direction = aim;
            }
            else
            {
                Vector3 m = move.normalized;
                float pitch = Mathf.Clamp(aim.y, -1f, 1f);
                float lean = Mathf.Sqrt(Mathf.Max(0f, 1f - pitch * pitch));
                float alignment = Vector3.Dot(m, flatAim);
                float verticalComponent = pitch * Mathf.Clamp01(0.35f + 0.65f * alignment);
                direction = (m * lean + Vector3.up * verticalComponent).normalized;
            }

            // A grounded dash never points down into the floor.
            if (grounded && direction.y < 0f)
            {
                direction.y = 0f;
                if (direction.sqrMagnitude < 0.01f) direction = flatAim;
                direction.Normalize();
            }
            return direction;
        }

        private void RecalculateSpeed()
        {
            // Speed falls from 6x to 2.5x move speed over 0.4s and then stays at 2.5x, because
            // Lerp clamps t.
            dashSpeed = this.moveSpeedStat * Mathf.Lerp(6f, 2.5f, fixedAge / 0.4f);
        }

        private void ApplyVelocity()
        {
            if (!this.characterMotor || dashDirection == Vector3.zero) return;
            // Force the motor off the ground so an upward dash can lift off.
            if (dashDirection.y > 0.05f) this.characterMotor.Motor.ForceUnground();
            this.characterMotor.velocity = dashDirection * dashSpeed;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            RecalculateSpeed();
            if (this.characterDirection && dashDirection != Vector3.zero)
            {
                Vector3 flat = new Vector3(dashDirection.x, 0f, dashDirection.z);
                if (flat.sqrMagnitude > 0.01f)
                    this.characterDirection.forward = flat.normalized;
            }
            if (this.cameraTargetParams)
                this.cameraTargetParams.fovOverride = Mathf.Lerp(dodgeFOV, 60f, fixedAge / 0.4f);
            ApplyVelocity();

            // Throw once at 0.14s. The sound plays everywhere, but only the authority spawns
            // knives.
            if (!threw && fixedAge >= 0.14f) ThrowKnives();

            if (isAuthority && fixedAge >= 0.4f)
                this.outer.SetNextStateToMain();
        }

        private void ThrowKnives()
        {
            threw = true;
            Util.PlaySound("HenrySwordSwing", this.gameObject);
            if (!isAuthority || !RasputinAssets.dashKnifeProjectilePrefab || debugNoKnives) return;

            Vector3 origin = this.characterBody.corePosition + Vector3.up * 0.4f;
            int knives = 6;
            var targets = RasputinTargeting.NearbyEnemies(this.characterBody, origin, 45f, knives);
            bool crit = RollCrit();

            for (int i = 0; i < knives; i++)
            {
                // Knives cycle through up to six targets. Each full pass over the targets turns
                // its knives a further 12 degrees. With one target, the six knives fan out from -6
                // to +54 degrees.
                HurtBox target = targets.Count > 0 ? targets[i % targets.Count] : null;
                Vector3 fireDir;
                if (target)
                {
                    Vector3 toTarget = target.transform.position - origin;
                    fireDir = toTarget.normalized;
                    fireDir = Quaternion.AngleAxis(((i / Mathf.Max(1, targets.Count)) - 0.5f) * 12f, Vector3.up) * fireDir;
                }
                else
                {
                    // With no targets, the knives fly out in a ring at 60-degree steps.
                    fireDir = Quaternion.Euler(0f, i * 360f / knives, 0f) * Vector3.forward;
                }

                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = RasputinAssets.dashKnifeProjectilePrefab,
                    position = origin,
                    rotation = Util.QuaternionSafeLookRotation(fireDir),
                    owner = this.gameObject,
                    damage = this.damageStat * 1.5f,
                    force = 150f,
                    crit = crit,
                    target = target ? target.gameObject : null
                });
            }
        }

        public override void OnExit()
        {
            if (this.cameraTargetParams)
                this.cameraTargetParams.fovOverride = -1f;
            // On exit, carry 1.3x move speed along the dash direction.
            if (isAuthority && this.characterMotor && dashDirection != Vector3.zero)
                this.characterMotor.velocity = dashDirection * this.moveSpeedStat * 1.3f;
            if (addedFallImmunity && this.characterBody)
                this.characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
            // Runs after base.OnExit so air control is restored last.
            if (this.characterMotor)
                this.characterMotor.disableAirControlUntilCollision = false;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(dashDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            dashDirection = reader.ReadVector3();
        }
    }
}

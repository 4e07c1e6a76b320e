/*
 * Runs one timed melee swing as an entity state. OnEnter scales the duration by attack speed,
 * starts the animation and builds an OverlapAttack from the damage and force fields. FixedUpdate
 * then advances a stopwatch, fires that attack on every step inside the hit window, and returns
 * the machine to its main state once the duration has passed. A hit on the authority plays the hit
 * sound, hops an airborne body once per swing and starts a hit stop, which freezes velocity and
 * animation playback and holds the stopwatch until the pause timer runs out. Fields read in
 * OnEnter must be set before it runs.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;

namespace EvriNia.Modules.BaseStates
{
    /// <summary>
    /// One swing: the hitbox group is hit between attackStartPercentTime and attackEndPercentTime of the duration,
    /// a hit pauses the swing briefly (hit stop) and hops an airborne body; after earlyExitPercentTime another skill may interrupt.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        /// <summary>
        /// Chooses the animation through 1 + swingIndex, so index 0 plays "Slash1" and index 1
        /// plays "Slash2".
        /// </summary>
        public int swingIndex;

        /// <summary>
        /// Passed to FindHitBoxGroup, so it must match the group name given to
        /// Prefabs.SetupHitBoxGroup for the model.
        /// </summary>
        protected string hitboxGroupName = "SwordGroup";

        protected DamageTypeCombo damageType = DamageTypeCombo.Generic;
        /// <summary>
        /// Multiplied by damageStat in OnEnter, so with the default body damage of 12 one hit deals
        /// 3.5 × 12 = 42.
        /// </summary>
        protected float damageCoefficient = 3.5f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;

        /// <summary>
        /// Fractions of duration: at attack speed 1 the 1 s swing hits from 0.2 s to 0.4 s of
        /// unpaused time.
        /// </summary>
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;

        /// <summary>
        /// Fraction of duration after which GetMinimumInterruptPriority drops to Any.
        /// </summary>
        protected float earlyExitPercentTime = 0.4f;

        /// <summary>
        /// Seconds before division by attack speed in OnHitEnemyAuthority.
        /// </summary>
        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        /// <summary>
        /// Upward speed handed to SmallHop; 0 or less disables the hop.
        /// </summary>
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingCenter";
        /// <summary>
        /// Animator float that the crossfade drives; the hit stop saves it, holds it at 0, and
        /// restores it.
        /// </summary>
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        private bool hasFired;
        /// <summary>
        /// Counts down on every FixedUpdate, even outside a pause, so it goes negative; only its
        /// sign against zero matters.
        /// </summary>
        private float hitPauseTimer;
        protected OverlapAttack attack;
        protected bool inHitPause;
        private bool hasHopped;
        /// <summary>
        /// Time into the swing, not counting hit stop; the hit window, early exit and end are all
        /// measured on it.
        /// </summary>
        protected float stopwatch;
        protected Animator animator;
        /// <summary>
        /// Captured when a hit stop starts and written back by RemoveHitstop.
        /// </summary>
        private Vector3 storedVelocity;
        private float storedPlaybackRate;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, attack speed 1.25 turns a 1 s base into 0.8 s, which also shortens the
            // hit window.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            // Aim mode lasts the whole swing plus half a second.
            StartAimMode(0.5f + duration, false);

            PlayAttackAnimation();

            attack = new OverlapAttack();
            attack.damageType = damageType;
            attack.attacker = gameObject;
            attack.inflictor = gameObject;
            attack.teamIndex = GetTeam();
            attack.damage = damageCoefficient * damageStat;
            attack.procCoefficient = procCoefficient;
            attack.hitEffectPrefab = hitEffectPrefab;
            attack.forceVector = bonusForce;
            attack.pushAwayForce = pushForce;
            attack.hitBoxGroup = FindHitBoxGroup(hitboxGroupName);
            // Crit is rolled once, so every hit of this swing shares the result.
            attack.isCrit = RollCrit();
            attack.impactSound = impactSound;
        }

        protected virtual void PlayAttackAnimation()
        {
            // Crossfades over 0.05 s on the "Gesture, Override" layer, fitting the clip to
            // duration through playbackRateParam.
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        public override void OnExit()
        {
            // Leaving the state mid-pause would otherwise leave the body stopped and the animation
            // frozen at playback rate 0.
            if (inHitPause) RemoveHitstop();
            base.OnExit();
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);

            // hasHopped is set even when grounded, so only the first hit of a swing can hop the
            // body.
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                    SmallHop(characterMotor, hitHopVelocity);
                hasHopped = true;
            }

            // A hit during a pause neither extends it nor stores again, since storing then would
            // capture the zeroed velocity and playback rate.
            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                storedPlaybackRate = animator ? animator.GetFloat(playbackRateParam) : 1f;
                // For example, 0.012 / 1.5 attack speed gives 0.008 s of pause.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void RemoveHitstop()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.SetFloat(playbackRateParam, storedPlaybackRate);
        }

        /// <summary>
        /// Runs once per swing through hasFired: the swing sound is pitched to attack speed and the
        /// muzzle effect plays at muzzleString.
        /// </summary>
        private void EnterAttack()
        {
            hasFired = true;
            Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
            if (swingEffectPrefab) EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            hitPauseTimer -= Time.fixedDeltaTime;
            // Restoration happens on the first step where the timer is spent, before the stopwatch
            // resumes on that same step.
            if (hitPauseTimer <= 0f && inHitPause) RemoveHitstop();

            // While paused the stopwatch stands still, which delays both the rest of the hit
            // window and the end of the state.
            if (!inHitPause) stopwatch += Time.fixedDeltaTime;
            else
            {
                // Re-applied on every paused step so the body stays still and the animation stays
                // frozen.
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (animator) animator.SetFloat(playbackRateParam, 0f);
            }

            //the window may fall between two steps: then it fires once on the step after it
            bool fireStarted = stopwatch >= duration * attackStartPercentTime;
            bool fireEnded = stopwatch >= duration * attackEndPercentTime;
            // Fires on every step inside the window; after the window it fires only if it never
            // fired. For example, with window ends 0.1 and 0.2, a stopwatch jumping from 0.08 to
            // 0.21 still fires once.
            if (fireStarted && (!fireEnded || !hasFired))
            {
                if (!hasFired) EnterAttack();
                // Only the authority runs the overlap and reacts to hits; other instances still
                // get the sound and effect from EnterAttack.
                if (isAuthority && attack.Fire()) OnHitEnemyAuthority();
            }

            // Only the authority changes the state when the swing is over.
            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Before the early-exit point, only interrupts of Skill priority or higher can cut the
        /// swing.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() =>
            stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;

        /// <summary>
        /// Receives the step index from a SteppedSkillDef, which picks the swing animation.
        /// </summary>
        public void SetStep(int i) => swingIndex = i;
    }
}

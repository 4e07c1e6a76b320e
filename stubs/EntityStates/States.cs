// Stand-in for the game (RoR2): entity states (EntityStates namespace). Not the game.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Death }
    [Serializable]
    public struct SerializableEntityStateType
    {
        readonly Type type;
        public SerializableEntityStateType(Type stateType) => type = stateType;
        internal EntityState Instantiate() => type == null ? null : (EntityState)Activator.CreateInstance(type);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true here; in RoR2 it holds only where the object has network authority.
        /// </summary>
        protected bool isAuthority => true;
        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { var t = GetModelTransform(); return t ? t.GetComponent<Animator>() : null; }
        protected ChildLocator GetModelChildLocator() { var t = GetModelTransform(); return t ? t.GetComponent<ChildLocator>() : null; }
        protected Transform FindModelChild(string name) { var c = GetModelChildLocator(); return c ? c.FindChild(name) : null; }
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f) => Play(layerName, animationStateName, playbackRateParam, duration, -1f);
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => Play(layerName, animationStateName, playbackRateParam, duration, crossfadeDuration);
        void Play(string layer, string state, string rate, float duration, float fade)
        {
            var a = GetModelAnimator();
            if (!a) return;
            if (!string.IsNullOrEmpty(rate)) a.SetFloat(rate, duration > 0f ? 1f / duration : 1f);
            if (fade < 0f) a.Play(state, a.GetLayerIndex(layer)); else a.CrossFadeInFixedTime(state, fade, a.GetLayerIndex(layer));
        }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            var b = characterBody;
            if (b) { attackSpeedStat = b.attackSpeed; damageStat = b.damage; critStat = b.crit; moveSpeedStat = b.moveSpeed; }
        }
        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        /// <summary>
        /// Duration and snap are ignored here: the body only turns to the aim ray once, with none
        /// of the aim timer RoR2 sets on the body.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false) { var d = characterDirection; if (d) d.forward = GetAimRay().direction; }
        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        protected TeamIndex GetTeam() { var t = GetComponent<TeamComponent>(); return t ? t.teamIndex : TeamIndex.None; }
        protected void SmallHop(CharacterMotor m, float v)
        {
            if (!m) return;
            m.Motor.ForceUnground();
            m.velocity = new Vector3(m.velocity.x, Mathf.Max(m.velocity.y, v), m.velocity.z);
        }
        protected HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var t = GetModelTransform();
            return t ? Array.Find(t.GetComponents<HitBoxGroup>(), g => g.groupName == groupName) : null;
        }
    }

    public class BaseSkillState : BaseState { }

    public class BaseCharacterMain : BaseState { }

    public class GenericCharacterMain : BaseCharacterMain
    {
        /// <summary>
        /// Only movement, two animator flags and skill buttons are handled here; RoR2's version
        /// also processes jumping and sprinting, which never happen in this stub.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var ib = inputBank;
            if (!isAuthority || !ib) return;
            if (characterMotor) characterMotor.moveDirection = ib.moveVector;
            if (characterDirection) characterDirection.moveVector = ib.moveVector;
            var a = GetModelAnimator();
            if (a) { a.SetBool("isGrounded", !characterMotor || characterMotor.isGrounded); a.SetBool("isMoving", ib.moveVector.sqrMagnitude > 0.01f); }
            var sl = skillLocator;
            if (!sl) return;
            for (var s = SkillSlot.Primary; s <= SkillSlot.Special; s++)
            {
                var g = sl.GetSkill(s); var b = ib.Button(s);
                if (b.down && g && (!g.mustKeyPress || !b.hasPressBeenClaimed) && g.ExecuteIfReady()) b.hasPressBeenClaimed = true;
            }
        }
    }

    public class Idle : EntityState { }
    internal class Uninitialized : EntityState { }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 1f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;
        internal void Extend(float duration) => stunDuration = Mathf.Max(stunDuration, fixedAge + duration);
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}
namespace EntityStates.Commando
{
    public class DodgeState : BaseState { public static float dodgeFOV = 82f; }
}

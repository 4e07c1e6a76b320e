// Stand-in for the game (RoR2): skills, skill slots, entity state machines. Not the game.
using System;
using EntityStates;
using RoR2.Skills;
using UnityEngine;
namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public string activationStateMachineName;
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool isCombatSkill = true, cancelSprintingOnActivation = true, forceSprintDuringState, mustKeyPress;
        public class BaseSkillInstanceData { }
        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot) && skillSlot.stateMachine && !skillSlot.stateMachine.HasPendingState()
            && skillSlot.stateMachine.CanInterruptState(interruptPriority);
        public virtual EntityState InstantiateNextState(GenericSkill skillSlot) => activationState.Instantiate();
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            var b = skillSlot.characterBody;
            if (cancelSprintingOnActivation && b) b.isSprinting = false;
            skillSlot.stock -= stockToConsume;
        }
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime) => skillSlot.RunRecharge(deltaTime);
    }

    public class SteppedSkillDef : SkillDef
    {
        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;
        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }
        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();
        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var s = base.InstantiateNextState(skillSlot);
            if (s is IStepSetter ss && skillSlot.skillInstanceData is InstanceData d) ss.SetStep(d.step);
            return s;
        }
        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData d) { d.stepResetTimer = 0f; if (++d.step >= stepCount) d.step = 0; }
        }
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            var m = skillSlot.stateMachine;
            if (m && !m.HasPendingState() && m.CanInterruptState(interruptPriority) && skillSlot.skillInstanceData is InstanceData d
                && (d.stepResetTimer += deltaTime) > stepGraceDuration) d.step = 0;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable] public struct Variant { public SkillDef skillDef; }
        public Variant[] variants = new Variant[0];
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[0].skillDef : null;
    }
}
namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public string skillName;
        public SkillFamily _skillFamily;
        public float cooldownScale = 1f;
        [NonSerialized] public int stock;
        [NonSerialized] public SkillDef.BaseSkillInstanceData skillInstanceData;
        [NonSerialized] public EntityStateMachine stateMachine;
        SkillDef _base, _def;
        int bonusStock;
        float rechargeStopwatch;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef => _def;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => _def ? _def.baseMaxStock + bonusStock : 1;
        public float finalRechargeInterval { get { float b = _def ? _def.baseRechargeInterval : 0f; return Mathf.Min(b, Mathf.Max(0.5f, b * cooldownScale)); } }
        public bool mustKeyPress => _def && _def.mustKeyPress;
        void Awake() { if (!_base && _skillFamily) SetBaseSkill(_skillFamily.defaultSkillDef); }
        void Start() => stock = maxStock;
        void FixedUpdate() { if (_def) _def.OnFixedUpdate(this, Time.fixedDeltaTime); }
        void OnDestroy() { if (_def) _def.OnUnassigned(this); _def = null; }
        public void SetBaseSkill(SkillDef def)
        {
            _base = def;
            if (_def == def) return;
            if (_def) _def.OnUnassigned(this);
            skillInstanceData = null;
            _def = def;
            stateMachine = def ? EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName) : null;
            if (def) skillInstanceData = def.OnAssigned(this);
            if (def) stock = maxStock;
        }
        public void SetBonusStockFromBody(int n) => bonusStock = n;
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            if ((rechargeStopwatch += dt) >= finalRechargeInterval) { stock = Math.Min(stock + _def.rechargeStock, maxStock); rechargeStopwatch = 0f; }
        }
        public bool IsReady() => _def && _def.IsReady(this);
        public bool CanExecute() => _def && _def.CanExecute(this);
        public bool ExecuteIfReady() { if (!CanExecute()) return false; _def.OnExecute(this); return true; }
        public void Reset() { rechargeStopwatch = 0f; if (stock < maxStock) stock = maxStock; }
        public void AddOneStock() => stock++;
        public void DeductStock(int count) => stock = Math.Max(0, stock - count);
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable] public struct PassiveSkill { public bool enabled; public string skillNameToken, skillDescriptionToken, keywordToken; public Sprite icon; }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
        public GenericSkill GetSkill(SkillSlot s) => s == SkillSlot.Primary ? primary : s == SkillSlot.Secondary ? secondary : s == SkillSlot.Utility ? utility : s == SkillSlot.Special ? special : null;
        public void ResetSkills() { foreach (var s in allSkills) s.Reset(); }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        [NonSerialized] public bool destroying;
        EntityState _state, next;
        public EntityState state => _state;
        void Awake() => _state = new Uninitialized { outer = this };
        void Start()
        {
            if (next != null || !(_state is Uninitialized)) return;
            SetState(initialStateType.Instantiate() ?? mainStateType.Instantiate() ?? new Idle());
        }
        /// <summary>
        /// Only the fixed step runs state logic here. The game's EntityStateMachine also calls the
        /// current state's Update every frame, which this stub never does.
        /// </summary>
        void FixedUpdate() { if (next != null) SetState(next); _state?.FixedUpdate(); }
        void OnDestroy() { destroying = true; _state?.OnExit(); _state = null; }
        public void SetNextState(EntityState s) { s.outer = this; next = s; }
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());
        public void SetState(EntityState s)
        {
            next = null; s.outer = this;
            _state?.OnExit();
            _state = s;
            s.OnEnter();
        }
        public bool HasPendingState() => next != null;
        public bool CanInterruptState(InterruptPriority p) => (next ?? _state) == null || (next ?? _state).GetMinimumInterruptPriority() <= p;
        public bool SetInterruptState(EntityState s, InterruptPriority p) { if (!CanInterruptState(p)) return false; SetNextState(s); return true; }
        public static EntityStateMachine FindByCustomName(GameObject go, string name) => go ? Array.Find(go.GetComponents<EntityStateMachine>(), m => m.customName == name) : null;
    }

    /// <summary>
    /// The game's NetworkStateMachine sends the state changes of these machines over the network.
    /// This stub only holds the list and sends nothing.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour { public EntityStateMachine[] stateMachines = new EntityStateMachine[0]; }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;
        public void SetStun(float duration)
        {
            if (targetStateMachine)
            {
                if (targetStateMachine.state is StunState st) st.Extend(duration);
                else targetStateMachine.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Pain);
            }
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
        }
    }
}

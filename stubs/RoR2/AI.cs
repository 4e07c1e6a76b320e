// Stand-in for the game (RoR2): monster AI picking skill drivers. Not the game.
using System.Linq;
using RoR2.Skills;
using UnityEngine;
namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum MovementType { ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum TargetType { CurrentEnemy }
        public enum AimType { None, AtMoveTarget }
        public enum ButtonPressType { Hold, Abstain }
        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public SkillDef requiredSkill;
        public bool requireSkillReady, requireEquipmentReady, selectionRequiresTargetLoS, selectionRequiresOnGround, selectionRequiresAimTarget,
            activationRequiresTargetLoS, activationRequiresAimTargetLoS, activationRequiresAimConfirmation, ignoreNodeGraph, shouldSprint, shouldFireEquipment,
            resetCurrentEnemyOnNextDriverSelection, noRepeat;
        public float minUserHealthFraction = float.NegativeInfinity, maxUserHealthFraction = float.PositiveInfinity,
            minTargetHealthFraction = float.NegativeInfinity, maxTargetHealthFraction = float.PositiveInfinity,
            minDistance, maxDistance = float.PositiveInfinity, moveInputScale = 1f, driverUpdateTimerOverride = -1f;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public AimType aimType = AimType.AtMoveTarget;
        public ButtonPressType buttonPressType;
        public AISkillDriver nextHighPriorityOverride;
    }

    public class BaseAI : MonoBehaviour
    {
        public float aimVectorDampTime, aimVectorMaxSpeed;
        void FixedUpdate()
        {
            var master = GetComponent<CharacterMaster>();
            var body = master ? master.GetBody() : null;
            var ib = body ? body.inputBank : null;
            if (!ib) return;
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            // The target is just the nearest live body of another team, chosen again every physics
            // step, unlike RoR2's BaseAI, which searches for targets on a refresh timer.
            var enemy = CharacterBody.readOnlyInstancesList.Where(b => b && b != body && b.healthComponent && b.healthComponent.alive && b.teamComponent && b.teamComponent.teamIndex != team)
                .OrderBy(b => (b.corePosition - body.corePosition).sqrMagnitude).FirstOrDefault();
            var sl = body.skillLocator;
            AISkillDriver d = null;
            if (enemy)
            {
                float dist = Vector3.Distance(body.corePosition, enemy.corePosition), self = body.healthComponent ? body.healthComponent.combinedHealthFraction : 1f,
                    target = enemy.healthComponent.combinedHealthFraction;
                bool los = !Physics.Linecast(body.corePosition, enemy.corePosition, LayerIndex.world.mask);
                // Only slot, required skill, readiness, distance, both health ranges and selection
                // line of sight are checked here; noRepeat, maxTimesSelected,
                // selectionRequiresOnGround and nextHighPriorityOverride, which RoR2's BaseAI
                // honours, have no effect.
                d = GetComponents<AISkillDriver>().FirstOrDefault(x =>
                {
                    var s = x.skillSlot == SkillSlot.None || !sl ? null : sl.GetSkill(x.skillSlot);
                    if (x.skillSlot != SkillSlot.None && (!s || x.requiredSkill && s.skillDef != x.requiredSkill || x.requireSkillReady && !s.IsReady())) return false;
                    return dist >= x.minDistance && dist <= x.maxDistance && self >= x.minUserHealthFraction && self <= x.maxUserHealthFraction
                        && target >= x.minTargetHealthFraction && target <= x.maxTargetHealthFraction && (!x.selectionRequiresTargetLoS || los);
                });
            }
            var move = Vector3.zero;
            if (d)
            {
                Vector3 to = enemy.corePosition - body.corePosition; to.y = 0f; to.Normalize();
                move = d.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? to : d.movementType == AISkillDriver.MovementType.FleeMoveTarget ? -to
                    : d.movementType == AISkillDriver.MovementType.StrafeMovetarget ? Vector3.Cross(Vector3.up, to) : Vector3.zero;
                if (d.aimType != AISkillDriver.AimType.None) ib.aimDirection = enemy.corePosition - ib.aimOrigin;
            }
            ib.moveVector = move * (d ? d.moveInputScale : 0f);
            for (var s = SkillSlot.Primary; s <= SkillSlot.Special; s++)
                ib.Button(s).PushState(d && d.skillSlot == s && d.buttonPressType != AISkillDriver.ButtonPressType.Abstain);
        }
    }
}

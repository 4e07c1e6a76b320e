/*
 * Two sample states derived from BaseTimedSkillState that only supply timing values: both use a
 * 1.5 duration and a 0.2 cast-start value, and their cast hooks are empty, so they act on nothing.
 */
using EntityStates;
using EvriNia.Modules.Characters;
using EvriNia.SkillStates.BaseStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Modules.BaseStates
{
  public class ExampleTimedSkillState : BaseTimedSkillState
  {
    public override float TimedBaseDuration => 1.5f;
    public override float TimedBaseCastStartPercentTime => 0.2f;
    public override float TimedBaseCastEndPercentTime => 0.9f;

    protected override void OnCastEnter()
    {
    }

    protected override void OnCastFixedUpdate()
    {
    }
    protected override void OnCastExit()
    {
    }
  }

  /// <summary>
  /// Overrides no cast-end value, OnCastFixedUpdate or OnCastExit, so those come from
  /// BaseTimedSkillState.
  /// </summary>
  public class ExampleDelayedSkillState : BaseTimedSkillState
  {
    public override float TimedBaseDuration => 1.5f;
    public override float TimedBaseCastStartPercentTime => 0.2f;

    protected override void OnCastEnter()
    {
    }

  }
}

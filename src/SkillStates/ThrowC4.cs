/*
 * Plants a C4 charge using the shared throw timing, with its own sounds and push force, no spoon
 * effect and no pin sound. It plays a 27-frame clip that releases at frame 13.
 */
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public class ThrowC4 : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.c4ProjectilePrefab;
        protected override float DamageCoefficient => RasputinStaticValues.c4DamageCoefficient;
        protected override string ThrowSound => "Play_item_proc_stickyBomb_activate";
        protected override string PinSound => null;
        protected override string ReleaseSound => "Play_engi_M2_arm";
        protected override bool SpoonFlick => false;
        protected override float BaseDuration => 0.55f;
        protected override float FireFraction => 0.55f;
        protected override float Force => 2000f;
        protected override float AnimLength => 27f;
        protected override float AnimRelease => 13f;

        // Standing still plays the full-body plant; otherwise only the upper body plays it.
        protected override void PlayThrowAnimation()
        {
            // At attack speed 1, fireTime is 0.55 * 0.55 = 0.3025, so the clip runs 0.3025 * 27 /
            // 13 ≈ 0.63 seconds.
            Animator animator = GetModelAnimator();
            // With no animator, or while moving or airborne, the upper-body layer is used.
            bool onGround = animator && animator.GetBool("isGrounded") && !animator.GetBool("isMoving");
            PlayAnimation(onGround ? "FullBody, Override" : "Gesture, Override", "PlantC4", "Plant.playbackRate", ClipDuration, 0f);
        }
    }
}

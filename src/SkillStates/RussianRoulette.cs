/*
 * Resolve plays the result of the chamber roll held in outcome: a blank, a bang or a golden shot.
 * Each branch plays its own sound and animation and then calls a server-only method (ServerBlank,
 * ServerBang or ServerGolden) for the gameplay effects. outcome is written after the base state
 * data and read back in the same order, so a remote copy of the state resolves to the same result.
 */
using System.Linq;
using EntityStates;
using EvriNia.Survivors.Rasputin;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // Special — six chambers, one fewer for each Adrenaline stack. The outcome is
    // rolled on entry and resolves at triggerTime, so you don't learn which
    // outcome you'll get until that flash.
    public partial class RussianRoulette : BaseSkillState
    {
        public static float bangAnimDuration = 0.85f;
        public static float goldenAnimDuration = 0.8f;

        // Sounds and animation play everywhere; the buffs and damage are
        // applied on the server only.
        void Resolve()
        {
            resolved = true;

            if (outcome == Blank)
            {
                Util.PlaySound("Play_bandit2_m1_reload_bullet", gameObject);
                // Only the authority resets the secondary and utility skills. Each slot is
                // null-checked, so a missing skill is skipped instead of throwing.
                if (base.isAuthority && skillLocator)
                {
                    if (skillLocator.secondary) skillLocator.secondary.Reset();
                    if (skillLocator.utility) skillLocator.utility.Reset();
                }
                if (NetworkServer.active)
                    ServerBlank();
                return;
            }

            Util.PlaySound("Play_bandit2_R_fire", gameObject);
            if (RasputinAssets.muzzleflashEffect)
                EffectManager.SimpleMuzzleFlash(RasputinAssets.muzzleflashEffect, gameObject, "RevolverMuzzle", false);

            if (outcome == Bang)
            {
                PlayCrossfade("Gesture, Override", "RouletteBang", "Roulette.playbackRate", bangAnimDuration, 0.03f);
                if (NetworkServer.active)
                    ServerBang();
            }
            else
            {
                Animator animator = GetModelAnimator();
                // The standing animation needs the character to be grounded and not moving. If
                // there is no animator, still is false, so the running variant is chosen.
                bool still = animator && animator.GetBool("isGrounded") && !animator.GetBool("isMoving");
                PlayCrossfade("Gesture, Override", still ? "RouletteGolden" : "RouletteGoldenRun",
                    "Roulette.playbackRate", goldenAnimDuration, 0.03f);
                if (NetworkServer.active)
                    ServerGolden();
            }
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // This must stay in step with OnDeserialize: the base data comes first, then the
            // outcome, in the same order and as the same type.
            writer.Write(outcome);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            outcome = reader.ReadByte();
        }
    }
}

/*
 * Throws a Molotov with its own sounds and animation state, a steeper arc and no spoon effect, and
 * keeps the shared timing and frame counts.
 */
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public class ThrowMolotov : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.molotovProjectilePrefab;
        protected override float DamageCoefficient => RasputinStaticValues.molotovDamageCoefficient;
        protected override string ThrowSound => "Play_item_use_molotov_throw";
        protected override string PinSound => "Play_bandit2_m1_reload_bullet";
        protected override string ReleaseSound => "Play_fireballsOnHit_shoot";
        protected override bool SpoonFlick => false;
        /// <summary>
        /// A bias of 0.15 tilts a level aim about 8.5 degrees upward.
        /// </summary>
        protected override float UpwardBias => 0.15f;
        protected override string AnimState => "ThrowMolotov";
    }
}

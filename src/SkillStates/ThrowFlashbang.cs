/*
 * Throws the flashbang projectile, leaving every timing, sound and arc setting at the shared
 * defaults.
 */
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public class ThrowFlashbang : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.flashbangProjectilePrefab;
        protected override float DamageCoefficient => RasputinStaticValues.flashDamageCoefficient;
    }
}

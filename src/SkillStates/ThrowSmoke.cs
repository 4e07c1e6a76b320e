/*
 * Throws underhand with the shared timing and sounds; since damageStat is multiplied by the zero
 * coefficient, the projectile's damage is always 0.
 */
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    // Smoke grenade, no damage.
    public class ThrowSmoke : BaseRasputinThrow
    {
        protected override GameObject Prefab => RasputinAssets.smokeGrenadeProjectilePrefab;
        protected override float DamageCoefficient => 0f;
        protected override string AnimState => "ThrowUnderhand";
        protected override float UpwardBias => 0.18f;
    }
}

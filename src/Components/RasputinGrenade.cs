/*
 * Runs a server-only effect when a grenade projectile explodes. The abstract base caches the
 * ProjectileController in Awake and subscribes to the ProjectileExplosion event. On detonation it
 * reads the team and owner from the controller and passes them, with the position, to the
 * subclass. The flashbang hands position and team to RasputinKit.Flash and logs the count it
 * returns. The smoke grenade first drops the point to the ground and then creates a smoke zone
 * there.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.Components {

    public abstract class RasputinGrenadeBehaviour : MonoBehaviour {

        protected ProjectileController controller;

        protected abstract void OnDetonateServer(Vector3 position, TeamIndex team, GameObject owner);

        protected virtual void Awake() {
            controller = GetComponent<ProjectileController>();
            ProjectileExplosion explosion = GetComponent<ProjectileExplosion>();
            // A projectile without a ProjectileExplosion never subscribes, so its OnDetonateServer
            // is never called.
            if (explosion) explosion.OnProjectileExplosion += OnExplosion;
        }

        private void OnExplosion(RoR2.BlastAttack blast, RoR2.BlastAttack.Result result) {
            if (!NetworkServer.active) return;
            // With no controller or no team filter, the team falls back to Player.
            TeamIndex team = controller && controller.teamFilter ? controller.teamFilter.teamIndex : TeamIndex.Player;
            GameObject owner = controller ? controller.owner : null;
            OnDetonateServer(transform.position, team, owner);
        }
    }

    public class RasputinFlashbang : RasputinGrenadeBehaviour {

        protected override void OnDetonateServer(Vector3 position, TeamIndex team, GameObject owner) {
            int blinded = RasputinKit.Flash(position, team);
            Log.Debug($"Rasputin: flashbang blinded {blinded}");
        }
    }

    public class RasputinSmokeGrenade : RasputinGrenadeBehaviour {

        protected override void OnDetonateServer(Vector3 position, TeamIndex team, GameObject owner) {
            // The cast starts half a unit above the blast so it still catches ground the grenade
            // is resting on. It reaches 80 units down, hits world geometry only and ignores
            // triggers. On a hit the zone sits one unit above the ground; otherwise it stays at
            // the blast point.
            if (Physics.Raycast(position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 80f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                position = hit.point + Vector3.up;
            }
            RasputinSmokeZone.Create(position, team);
        }
    }
}

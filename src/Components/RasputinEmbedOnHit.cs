/*
 * Two marker components: RasputinEmbedOnHit carries a stack count that defaults to 1, and
 * RasputinRipOnHit carries no data.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.Components {

    public class RasputinEmbedOnHit : MonoBehaviour {

        public int stacks = 1;
    }

    public class RasputinRipOnHit : MonoBehaviour {
    }
}

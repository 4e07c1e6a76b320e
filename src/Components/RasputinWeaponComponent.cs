using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.Components {

    // Shared weapon state the skill states consult.
    public class RasputinWeaponComponent : MonoBehaviour {

        /// <summary>
        /// Starts far in the past, so any time window checked against it counts as elapsed.
        /// </summary>
        public float lastKunaiTime = -100f;
    }
}

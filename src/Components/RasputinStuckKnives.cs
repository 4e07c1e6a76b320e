using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.Components {

    // Knives stuck in embedded bodies: one per embed stack, placed on the
    // surface of the body's main hurtbox. Client-side, parented to the body,
    // so they move with it and vanish with the buff
    public class RasputinStuckKnives : MonoBehaviour {

        /// <summary>
        /// Caps the shown knives at 10, whatever the embed stack count.
        /// </summary>
        private const int MaxShown = 10;
        private readonly List<GameObject> knives = new List<GameObject>();
        private CharacterBody body;
        private float timer;

        // Attaches the component to every body that starts on a client, at most
        // one per body
        public static void Init() {
            CharacterBody.onBodyStartGlobal += body => {
                // Clients only, so dedicated servers never build knife meshes.
                if (!NetworkClient.active || !body || body.GetComponent<RasputinStuckKnives>()) return;
                body.gameObject.AddComponent<RasputinStuckKnives>();
            };
        }

        private void Awake() { body = GetComponent<CharacterBody>(); }

        private void Update() {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // Syncs with the buff count every 0.15 s, not every frame.
            timer = 0.15f;

            int want = body && RasputinBuffs.embedded ? Mathf.Min(body.GetBuffCount(RasputinBuffs.embedded), MaxShown) : 0;
            // Knives are removed newest first, so older knives stay where they were placed.
            while (knives.Count > want) {
                GameObject knife = knives[knives.Count - 1];
                knives.RemoveAt(knives.Count - 1);
                if (knife) Destroy(knife);
            }
            while (knives.Count < want) {
                GameObject knife = Spawn();
                if (!knife) break;  // mesh missing: stop rather than retry every frame
                knives.Add(knife);
            }
        }

        private GameObject Spawn() {
            if (!RasputinAssets.stuckKnifeMesh || !body) return null;
            HurtBox hurtBox = body.mainHurtBox;
            Transform parent = hurtBox ? hurtBox.transform : transform;
            Collider hurtCollider = hurtBox ? hurtBox.collider : null;
            Vector3 center = hurtCollider ? hurtCollider.bounds.center : body.corePosition;

            Vector3 dir = Random.onUnitSphere;
            dir.y *= 0.5f;   // flatten the scatter: knives stick at torso height, not over bald pates
            dir.Normalize();

            // The collider's own surface along the ray
            Vector3 end;
            try {
                end = hurtCollider ? hurtCollider.ClosestPoint(center + dir * 100f)
                                   : center + dir * body.radius;
            }
            catch {
                end = center + dir * body.radius;  // ClosestPoint rejects a non-convex collider: settle for the body radius
            }

            GameObject knife = new GameObject("RasputinStuckKnife");
            // Parented to the hurtbox, so the knife follows the bone it sits on.
            knife.transform.SetParent(parent, true);
            // Pushed 0.08 m outward so the blade shows outside the collider surface.
            knife.transform.position = end + dir * 0.08f;
            // Pointed inward, with a random roll around the blade's line
            knife.transform.rotation = Quaternion.LookRotation(-dir)
                                     * Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
            // The mesh is a child of the knife object, so destroying the knife removes the mesh.
            Object.Instantiate(RasputinAssets.stuckKnifeMesh, knife.transform, false);
            return knife;
        }

        private void OnDestroy() {
            foreach (GameObject knife in knives) if (knife) Destroy(knife);
            knives.Clear();
        }
    }
}

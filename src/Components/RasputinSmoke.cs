/*
 * Creates a timed smoke zone on the server and drives a ghostly overlay on cloaked bodies. Create
 * runs only on the server and builds a plain GameObject holding the zone, and also spawns the
 * cloud effect. Every 0.25 s of FixedUpdate, the zone refreshes short buffs on every living body
 * inside a vertically squashed sphere. Bodies on the zone's team get Cloak and CloakSpeed, and all
 * others get Slow50, until the zone's age reaches its duration. RasputinSmokeLook runs separately
 * on a body and shows or fades its overlay purely by whether Cloak is present.
 */
using System.Collections.ObjectModel;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.Components {
    // A server-side smoke zone that cloaks allies and slows enemies inside it
    public class RasputinSmokeZone : MonoBehaviour {

        /// <summary>
        /// The radius and duration are taken from RasputinStaticValues at creation, and Create
        /// leaves them unchanged.
        /// </summary>
        public float radius = RasputinStaticValues.smokeRadius;
        public float duration = RasputinStaticValues.smokeDuration;
        public TeamIndex team;

        private float age;
        private float buffTimer;
        private float puffTimer;

        public static RasputinSmokeZone Create(Vector3 position, TeamIndex team) {
            // On a client nothing is created and null is returned.
            if (!NetworkServer.active) return null;
            GameObject zone = new GameObject("RasputinSmokeZone");
            zone.transform.position = position;
            RasputinSmokeZone smoke = zone.AddComponent<RasputinSmokeZone>();
            smoke.team = team;
            Log.Debug($"Rasputin: smoke zone at {position}");
            if (RasputinAssets.smokeCloudEffect) {
                EffectManager.SpawnEffect(RasputinAssets.smokeCloudEffect, new EffectData {
                    origin = position, rotation = Quaternion.identity,
                }, true);
            }
            return smoke;
        }

        private void FixedUpdate() {
            if (!NetworkServer.active) {
                // The zone is a local object with no network identity, so a copy outside the
                // server removes itself.
                Destroy(gameObject);
                return;
            }
            float dt = Time.fixedDeltaTime;
            age += dt;
            if (age >= duration) {
                Destroy(gameObject);
                return;
            }

            // Allies inside get Cloak and CloakSpeed for 0.6 s, refreshed while
            // they stay, so it lapses on its own a beat after they leave.
            // Enemies inside are slowed.
            buffTimer -= dt;
            if (buffTimer <= 0f) {
                // Refreshing every 0.25 s with buffs that last 0.6 s keeps them continuous. Once a
                // body leaves, its buffs run out 0.35 to 0.6 s later, depending on when the last
                // refresh landed.
                buffTimer = 0.25f;
                ApplyBuffs();
            }

            // Fallback puffs when the cloud effect is missing
            puffTimer -= dt;
            if (puffTimer <= 0f && RasputinAssets.smokePuffEffect && !RasputinAssets.smokeCloudEffect) {
                puffTimer = 0.8f;
                Vector3 center = transform.position;
                for (int i = 0; i < 3; i++) {
                    // The first puff falls within 20% of the radius from the centre and the other
                    // two within 75%, each half a unit above the ground point.
                    Vector2 offset = Random.insideUnitCircle * radius * (i == 0 ? 0.2f : 0.75f);
                    EffectManager.SpawnEffect(RasputinAssets.smokePuffEffect, new EffectData {
                        origin = center + new Vector3(offset.x, 0.5f, offset.y),
                        rotation = Quaternion.identity,
                    }, true);
                }
            }
        }

        private void ApplyBuffs() {
            Vector3 center = transform.position;
            float radiusSq = radius * radius;
            ReadOnlyCollection<CharacterBody> bodies = CharacterBody.readOnlyInstancesList;
            // Walks the global body list in reverse and only reads it.
            for (int i = bodies.Count - 1; i >= 0; i--) {
                CharacterBody body = bodies[i];
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent) continue;
                Vector3 delta = body.corePosition - center;
                // Vertical reach shrinks to radius / 1.6. Example: with a radius of 8, a body 5
                // units straight above the centre gives 5 * 1.6 = 8, which is exactly the edge.
                delta.y *= 1.6f;  // flattened: the zone reaches less far up and down
                if (delta.sqrMagnitude > radiusSq) continue;
                // Team membership alone decides the effect, so bodies of any other team are
                // slowed.
                if (body.teamComponent.teamIndex == team) {
                    RasputinKit.RefreshTimedBuff(body, RoR2Content.Buffs.Cloak, 0.6f);
                    RasputinKit.RefreshTimedBuff(body, RoR2Content.Buffs.CloakSpeed, 0.6f);
                } else {
                    RasputinKit.RefreshTimedBuff(body, RoR2Content.Buffs.Slow50, 0.6f);
                }
            }
        }
    }

    // A lingering ghost overlay on the model while the cloak buff is up,
    // fading out once it drops
    public class RasputinSmokeLook : MonoBehaviour {

        /// <summary>
        /// Static, so the ghost material is loaded once and shared by every instance.
        /// </summary>
        private static Material ghostMat;
        private CharacterBody body;
        private TemporaryOverlayInstance overlay;

        private void Awake() {
            body = GetComponent<CharacterBody>();
            if (!ghostMat) {
                ghostMat = RasputinAssets.LoadVanilla<Material>("RoR2/Base/Common/VFX/Ghost/matGhostEffect.mat", null);
            }
        }

        private void Update() {
            bool want = body && body.HasBuff(RoR2Content.Buffs.Cloak);
            // Acts only when the buff state and the overlay state disagree, so Show and Hide each
            // run once per transition.
            if (want && overlay == null) Show();
            else if (!want && overlay != null) Hide();
        }

        private void Show() {
            CharacterModel model = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
            // Without a character model or the material, no overlay is made, and Update will try
            // again next frame.
            if (!model || !ghostMat) return;
            overlay = TemporaryOverlayManager.AddOverlay(body.gameObject);
            overlay.duration = float.MaxValue;  // deliberately unbounded
            overlay.animateShaderAlpha = true;
            // A flat curve at 1 keeps the ghost fully visible for as long as the cloak lasts.
            overlay.alphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            overlay.destroyComponentOnEnd = true;
            overlay.originalMaterial = ghostMat;
            overlay.AddToCharacterModel(model);
        }

        private void Hide() {
            // Switching to a falling curve with a fresh stopwatch and a 0.25 s duration fades the
            // ghost out. Because destroyComponentOnEnd is set, the overlay then removes itself.
            overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            overlay.stopwatch = 0f;
            overlay.duration = 0.25f;
            overlay = null;  // runs out on its own, like the vanilla cloak fade
        }

        private void OnDisable() {
            // Disabling the component starts the fade, so the overlay does not stay forever with
            // its unbounded duration.
            if (overlay != null) Hide();
        }
    }
}

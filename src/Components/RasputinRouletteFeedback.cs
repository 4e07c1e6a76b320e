/*
 * Shows each roulette pull's result on every client and keeps the click-streak bookkeeping. The
 * server tracks the streak through ServerNextStreak, ServerClicked and ServerResetStreak, and
 * publishes each verdict through PublishServer as the rouletteResult buff count. Every copy's
 * Update notices the count change, decodes it, and calls Present no earlier than the pull's
 * trigger moment. Present plays the click or the shot; on a click the authority also gets skill
 * resets and a double-or-nothing offer. BeginPull must run at press time so the HUD and local
 * streak are ready before the verdict arrives, and LateUpdate bends the arm during the golden
 * animation.
 */
using EvriNia.Survivors.Rasputin.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin.Components {
    // Everyone learns the verdict through a buff whose count encodes it. The
    // server bumps that count on every pull. Any CHANGE in the count is a fresh
    // verdict: the sequence digit it carries makes every replay (even one that
    // decodes the same) move the count.
    public class RasputinRouletteFeedback : MonoBehaviour {

        /// <summary>
        /// Number of distinct outcome and chamber codes within one sequence step; Encode and Decode
        /// both rely on it as the stride of the sequence digit.
        /// </summary>
        private const int Codes = 18;
        private const int Sequences = 10;
        private RoR2.CharacterBody body;

        // ---- The spin spectacle ----
        private int lastCode;
        /// <summary>
        /// The first Update only records the current count, so a verdict already on the body when
        /// this component starts is never replayed as new.
        /// </summary>
        private bool baselined;

        /// <summary>
        /// -1 means no verdict is waiting to be presented.
        /// </summary>
        private int pendingOutcome = -1;
        private int pendingChambers;
        /// <summary>
        /// Starts far in the past so a verdict seen before any BeginPull is never treated as early.
        /// </summary>
        private float pullStart = -100f;
        private float presentAt;

        private RevolverRouletteHUD hud;

        // The click streak: the server times and numbers consecutive clean
        // clicks, the client mirrors it
        private int serverStreak;
        private float serverLastClick = -100f;
        private float localLastClick = -100f;
        private float offerUntil = -1f;
        private bool grantedStock;
        private int localStreak = 1;
        /// <summary>
        /// Extra slack added to the double-or-nothing window on both client and server, so a
        /// chained pull that lands slightly late still counts as part of the streak.
        /// </summary>
        private const float StreakGrace = 0.75f;

        // ---- The golden roll ----
        private Animator animator;
        private int gestureLayer = -1;
        private Transform gun;
        private Transform muzzle;
        private Transform upperArm;

        /// <summary>
        /// The +1 keeps every code at 1 or above, so a count of 0 always means no verdict. Example:
        /// outcome 2, chambers 4, seq 3 gives 1 + 2 + 3*3 + 18*3 = 66.
        /// </summary>
        public static int Encode(int outcome, int chambers, int seq) {
            return 1 + outcome + 3 * (Mathf.Clamp(chambers, 1, RasputinStaticValues.rouletteChambers) - 1) + Codes * seq;
        }

        /// <summary>
        /// Inverts Encode. For 66: rest = 65, seq = 65/18 = 3, rest = 65%18 = 11, chambers = 11/3 +
        /// 1 = 4, outcome = 11%3 = 2.
        /// </summary>
        public static void Decode(int code, out int outcome, out int chambers, out int seq) {
            int rest = Mathf.Max(0, code - 1);
            seq = rest / Codes;
            rest %= Codes;
            chambers = rest / 3 + 1;
            outcome = rest % 3;
        }

        private void Awake() { body = GetComponent<CharacterBody>(); }

        private bool IsLocalPlayer => body && body.isPlayerControlled && body.hasEffectiveAuthority;

        // ---- Client spin spectacle -------------------------------------------

        // The drum opens at press time with the local streak's gain; the
        // server's verdict arrives afterwards as the buff bump Update watches.
        public void BeginPull(int chambersGuess, bool golden) {
            pullStart = Time.time;
            // The streak grows by one, up to the maximum, when the previous local click is within
            // the window plus grace; otherwise it restarts at 1.
            localStreak = Time.time - localLastClick <= RasputinStaticValues.doubleOrNothingWindow + StreakGrace
                ? Mathf.Min(localStreak + 1, RasputinStaticValues.doubleOrNothingMaxStreak)
                : 1;
            // Any open offer is closed, and a stock granted for it is no longer taken back at
            // expiry.
            offerUntil = -1f;
            grantedStock = false;
            // Only the controlling player sees the drum HUD; other copies still track timing and
            // streak. An existing HUD is replaced, not stacked.
            if (!IsLocalPlayer) return;
            if (hud) Destroy(hud.gameObject);
            hud = RevolverRouletteHUD.Show(chambersGuess, golden);
        }

        // ---- Server: the click streak -----------------------------------------

        public int ServerNextStreak() {
            // Mirrors the client rule in BeginPull, so both sides agree on the streak value for
            // the same pull.
            if (Time.time - serverLastClick > RasputinStaticValues.doubleOrNothingWindow + StreakGrace) return 1;
            return Mathf.Min(serverStreak + 1, RasputinStaticValues.doubleOrNothingMaxStreak);
        }

        public void ServerClicked(int streak) {
            serverLastClick = Time.time;
            serverStreak = streak;
        }

        /// <summary>
        /// Moves the last click far into the past and zeroes the streak, which breaks the chain.
        /// </summary>
        public void ServerResetStreak() {
            serverLastClick = -100f;
            serverStreak = 0;
        }

        // Publishes the verdict as the next buff count, advancing the sequence digit
        public void PublishServer(byte outcome, int chambers) {
            if (!NetworkServer.active || !body || !RasputinBuffs.rouletteResult) return;
            int current = body.GetBuffCount(RasputinBuffs.rouletteResult);
            int seq;
            Decode(current, out _, out _, out seq);
            // The first verdict, published when no count exists yet, gets sequence 0. Later ones
            // step the digit and wrap after 9, so a repeat of the same result still changes the
            // count. Example: current 66 has seq 3, so the next verdict is published with seq 4.
            int next = current <= 0 ? 0 : (seq + 1) % Sequences;
            body.SetBuffCount(RasputinBuffs.rouletteResult.buffIndex, Encode(outcome, chambers, next));
        }

        private void Update() {
            if (!body || !RasputinBuffs.rouletteResult) return;
            int count = body.GetBuffCount(RasputinBuffs.rouletteResult);
            if (!baselined) {
                baselined = true;
                lastCode = count;
            }
            else if (count != lastCode) {
                lastCode = count;
                // A change down to 0 only updates lastCode and presents nothing.
                if (count > 0) {
                    Decode(count, out pendingOutcome, out pendingChambers, out _);
                    // A verdict that arrives within 2.5 s of the press waits until the pull's
                    // trigger time, so the reveal matches the HUD spin. A later verdict, or one
                    // with no pull, is shown at once.
                    bool early = Time.time - pullStart < 2.5f;
                    presentAt = early ? Mathf.Max(Time.time, pullStart + RussianRoulette.triggerTime) : Time.time;
                    if (hud) hud.Resolve(pendingOutcome, pendingChambers, presentAt, localStreak);
                }
            }

            // Present runs once per verdict because pendingOutcome goes back to -1 before the
            // call.
            if (pendingOutcome >= 0 && Time.time >= presentAt) {
                int outcome = pendingOutcome;
                pendingOutcome = -1;
                Present(outcome);
            }

            // When the offer lapses, the special stock added for it is taken back, but only if
            // this component granted it and a stock is still left.
            if (offerUntil > 0f && Time.time > offerUntil) {
                offerUntil = -1f;
                GenericSkill special = body.hasEffectiveAuthority && body.skillLocator ? body.skillLocator.special : null;
                if (grantedStock && special && special.stock > 0) special.DeductStock(1);
                grantedStock = false;
            }
        }

        private void Present(int outcome) {
            // Outcome 0 is the clean click. Only the authority resets the secondary and utility
            // skills and gets the offer, while the sound plays on every copy.
            if (outcome == 0) {
                Util.PlaySound("Play_bandit2_m1_reload_bullet", gameObject);
                localLastClick = Time.time;
                if (body.hasEffectiveAuthority && body.skillLocator) {
                    if (body.skillLocator.secondary) body.skillLocator.secondary.Reset();
                    if (body.skillLocator.utility) body.skillLocator.utility.Reset();
                    GenericSkill special = body.skillLocator.special;
                    // No offer is made once the streak is at its maximum. The stock is added only
                    // if there is room, and grantedStock records that so the expiry takes back
                    // only what was given.
                    if (localStreak < RasputinStaticValues.doubleOrNothingMaxStreak && special) {
                        offerUntil = Time.time + RasputinStaticValues.doubleOrNothingWindow;
                        if (special.stock < special.maxStock) {
                            special.AddOneStock();
                            grantedStock = true;
                        }
                        if (hud) hud.OfferDouble(offerUntil, RussianRoulette.ClickGain(localStreak + 1));
                    }
                }
                return;
            }

            // Clearing the last click makes the next pull start its streak at 1.
            localLastClick = -100f;
            Util.PlaySound("Play_bandit2_R_fire", gameObject);
            if (RasputinAssets.muzzleflashEffect) {
                EffectManager.SimpleMuzzleFlash(RasputinAssets.muzzleflashEffect, gameObject, "RevolverMuzzle", false);
            }

            // The animation change applies only while the gesture layer is in the Roulette state.
            // Otherwise sound and flash still play, but the pose is left alone.
            if (!FindRig() || gestureLayer < 0) return;
            AnimatorStateInfo st = animator.GetCurrentAnimatorStateInfo(gestureLayer);
            if (!st.IsName("Roulette")) return;
            animator.SetFloat("Roulette.playbackRate", 1f);
            // Outcome 1 plays the bang. Any other outcome, which from Decode can only be 2, plays
            // the golden variant: standing if grounded and not moving, otherwise the running one.
            if (outcome == 1) {
                animator.CrossFadeInFixedTime("RouletteBang", 0.03f, gestureLayer);
                return;
            }
            bool grounded = animator.GetBool("isGrounded") && !animator.GetBool("isMoving");
            animator.CrossFadeInFixedTime(grounded ? "RouletteGolden" : "RouletteGoldenRun", 0.03f, gestureLayer);
        }

        // ---- Golden roll: arm turn applied after the animator's pass ----------

        private const float GoldenFrames = 24f;

        private bool FindRig() {
            // Once found, the animator is cached, so the child transforms and layer index are
            // looked up a single time. The children may still be null if the ChildLocator lacks
            // them.
            if (animator) return true;
            Transform rig = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!rig) return false;
            animator = rig.GetComponent<Animator>();
            ChildLocator locator = rig.GetComponent<ChildLocator>();
            if (locator) {
                gun = locator.FindChild("Revolver");
                muzzle = locator.FindChild("RevolverMuzzle");
                upperArm = locator.FindChild("UpperArmR");
            }
            gestureLayer = animator ? animator.GetLayerIndex("Gesture, Override") : -1;
            return animator;
        }

        /// <summary>
        /// Runs after the animator has posed the model, so the extra arm rotation applies on top of
        /// this frame's animation.
        /// </summary>
        private void LateUpdate() {
            if (!body || !body.inputBank || !FindRig()
                || gestureLayer < 0 || !gun || !muzzle || !upperArm) return;
            AnimatorStateInfo st = animator.GetCurrentAnimatorStateInfo(gestureLayer);
            if (!st.IsName("RouletteGolden") && !st.IsName("RouletteGoldenRun")) return;
            // Maps the clip's normalized time onto a 24-frame timeline. The roll is 0 before frame
            // 1, rises linearly to 1 by frame 3, holds until 15, and falls back to 0 by 21.
            // Examples: frame 2 gives 0.5 and frame 18 gives 0.5.
            float f = st.normalizedTime * GoldenFrames;
            float roll = f < 1f ? 0
                : f < 3 ? (f - 1) / 2f
                : f < 15 ? 1
                : f < 21 ? 1 - (f - 15) / 6f
                : 0;
            if (roll <= 0f) return;

            // Turn the upper arm so the gun's flat muzzle direction swings
            // toward the aim, capped at 60 degrees and weighted by the roll
            Vector3 gunDir = muzzle.position - gun.position;
            Vector3 flatGun = new Vector3(gunDir.x, 0f, gunDir.z);
            // Skips the turn when gun and muzzle coincide or the barrel points straight up or
            // down, since no horizontal direction can be derived then.
            if (gunDir.sqrMagnitude < 1e-6f || flatGun.sqrMagnitude < 1e-6f) return;
            Quaternion target = Quaternion.RotateTowards(Quaternion.identity,
                Quaternion.FromToRotation(flatGun.normalized, body.inputBank.aimDirection), 60f);
            // Pre-multiplying applies the turn in world space on top of the animated rotation. A
            // roll of 0.5 applies half of the capped rotation.
            upperArm.rotation = Quaternion.Slerp(Quaternion.identity, target, roll) * upperArm.rotation;
        }

        private void OnDestroy() {
            // The HUD is a separate object, so it has to be removed with this component.
            if (hud) Destroy(hud.gameObject);
        }
    }
}

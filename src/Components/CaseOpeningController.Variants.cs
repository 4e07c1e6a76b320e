/*
 * Rolls, reveals and grants one case per stage for the body this sits on. On the server,
 * FixedUpdate waits caseFirstDelay and rolls a luck-biased tier and a variant of it. It then puts
 * the caseSpinning buff on the body and grants the variant once caseSpinDuration has run out. The
 * static opened map, keyed by master and stage clear count, makes a later body of the same master
 * re-grant the recorded case instead of rolling again. On every instance, Update watches the buff
 * and the current variant: the buff's onset plays the unbox gesture and, for the local player,
 * shows the reel HUD; a change of variant applies the knife finish and resolves the HUD.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

#pragma warning disable Publicizer001

namespace EvriNia.Survivors.Rasputin.Components
{
    /// <summary>
    /// Opens a case once per stage: rolls a luck-weighted tier and a variant of that tier, plays the reel, then grants it.
    /// The result is recorded per master, so a respawn in the same stage re-grants the same case instead of rolling again.
    /// </summary>
    public partial class CaseOpeningController : MonoBehaviour
    {
        private RoR2.CharacterBody body;
        /// <summary>
        /// Set once this component has tried its open or re-grant, so later ticks skip it;
        /// ForceOpen and ForceVariantServer are the only other writers.
        /// </summary>
        private bool handledThisBody;
        private float timer;
        /// <summary>
        /// Tier waiting to be granted, or -1 for none; while it is 0 or more, FixedUpdate only
        /// counts pendingDelay down.
        /// </summary>
        private int pendingTier = -1;
        private CaseVariant pendingVariant;
        private float pendingDelay;
        private bool wasSpinning;
        /// <summary>
        /// Index of the variant whose reveal was last shown. It starts at -2 so the first Update
        /// differs even from the no-case value -1.
        /// </summary>
        private int shownVariant = -2;
        private CaseRouletteHUD hud;

        /// <summary>
        /// Both arrays are indexed by the tier 0, 1 or 2 that RollOnce returns.
        /// </summary>
        private static readonly string[] TierNames = { "COMMON", "RARE", "LEGENDARY" };
        private static readonly string[] TierColors = { "26FF73", "FF2E2E", "FFCC4D" };
        // Marks the model's materials for a rebuild after the finish swap.
        private static readonly FieldInfo materialsDirty = typeof(CharacterModel).GetField("materialsDirty", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Static and keyed by master so it outlives bodies; a variant of -1 records a roll that
        /// started but was never granted.
        /// </summary>
        private static readonly Dictionary<CharacterMaster, (int stage, int variant)> opened = new Dictionary<CharacterMaster, (int stage, int variant)>();

        private void Awake()
        {
            this.body = this.GetComponent<RoR2.CharacterBody>();
            this.timer = RasputinStaticValues.caseFirstDelay;
            // RussianRoulette finds this feedback component with GetComponent, so it is added here
            // when the body lacks one.
            if (!this.GetComponent<RasputinRouletteFeedback>()) this.gameObject.AddComponent<RasputinRouletteFeedback>();
        }

        private void FixedUpdate()
        {
            // Server only; a dead body freezes both the reel countdown and the first-open timer.
            if (!NetworkServer.active || !this.body || !this.body.healthComponent || !this.body.healthComponent.alive) return;

            if (this.pendingTier >= 0)
            {
                this.pendingDelay -= Time.fixedDeltaTime;
                if (this.pendingDelay <= 0f) this.GrantResult();
                return;
            }
            if (this.handledThisBody) return;

            this.timer -= Time.fixedDeltaTime;
            if (this.timer > 0f) return;
            this.handledThisBody = true;

            // Already opened this stage (respawn): re-grant the recorded case or stay caseless — never re-roll.
            int stage = Run.instance ? Run.instance.stageClearCount : 0;
            CharacterMaster owner = this.body.master;
            // An entry from an earlier stage fails the stage check and falls through to a fresh
            // roll.
            if (owner && opened.TryGetValue(owner, out var entry) && entry.stage == stage)
            {
                // A -1 entry means the earlier body died during its reel, so this body is given
                // nothing.
                if (entry.variant >= 0) RasputinCaseVariants.GrantServer(this.body, RasputinCaseVariants.All[entry.variant]);
                return;
            }

            this.pendingTier = RollTier(owner ? owner.luck : 0f);
            this.pendingVariant = RollVariant(this.pendingTier);
            this.pendingDelay = RasputinStaticValues.caseSpinDuration;
            // Clearing the old case makes Update read no variant, so the granted one counts as a
            // change and is revealed even if it has the same index.
            RasputinCaseVariants.ClearServer(this.body);
            this.body.AddTimedBuff(RasputinBuffs.caseSpinning, 3.7f);
            // Written before the grant so that dying mid-reel still counts as this stage's open.
            if (owner) opened[owner] = (stage, -1);
        }

        private static int RollTier(float luck)
        {
            // Luck is rounded and its size gives the extra rolls: 1.4 gives one, -2 gives two, and
            // 0.4 gives none.
            int passes = Mathf.Abs(Mathf.RoundToInt(luck));
            int tier = RollOnce();
            for (int i = 0; i < passes; i++)
            {
                // Positive luck keeps the best of all rolls and negative luck the worst; with luck
                // 2 and rolls 0, 1, 0, the tier is 1.
                tier = luck > 0f ? Mathf.Max(tier, RollOnce()) : Mathf.Min(tier, RollOnce());
            }
            return tier;
        }

        private static CaseVariant RollVariant(int tier)
        {
            CaseVariant[] pool = RasputinCaseVariants.OfTier(tier);
            // Uniform pick, since the int overload of Random.Range excludes its upper bound.
            return pool[UnityEngine.Random.Range(0, pool.Length)];
        }

        /// <summary>Tier weights for a fresh open (common-heavy).</summary>
        private static int RollOnce()
        {
            float roll = UnityEngine.Random.value;
            // The thresholds add up: a roll below legendaryChance is legendary, the next
            // rareChance of the range is rare, and the rest is common.
            if (roll < RasputinStaticValues.legendaryChance) return 2;
            if (roll < RasputinStaticValues.legendaryChance + RasputinStaticValues.rareChance) return 1;
            return 0;
        }

        private void GrantResult()
        {
            int tier = this.pendingTier;
            // Falls back to the first variant of the tier if the pending one was cleared.
            CaseVariant variant = this.pendingVariant ?? RasputinCaseVariants.OfTier(tier)[0];
            this.pendingTier = -1;
            this.pendingVariant = null;

            // Ending the buff early makes Update's wasSpinning fall, ready for the next onset.
            this.body.ClearTimedBuffs(RasputinBuffs.caseSpinning);
            RasputinCaseVariants.GrantServer(this.body, variant);
            // Recorded per stage so a respawn re-grants this case instead of opening a new one.
            CharacterMaster owner = this.body.master;
            if (owner)
            {
                // Replaces the -1 placeholder with the granted index.
                opened[owner] = (Run.instance ? Run.instance.stageClearCount : 0, variant.index);
            }
            Chat.SimpleChatMessage chat = new Chat.SimpleChatMessage();
            chat.baseToken = $"<color=#{TierColors[tier]}>{Util.EscapeRichTextForTextMeshPro(this.body.GetUserName())} unboxed a {TierNames[tier]} case: <b>{variant.name}</b></color> <color=#D8DCE4>({variant.StatText(", ")})</color>";
            Chat.SendBroadcastChat(chat);
        }

        /// <summary>Debug only: skip the reel and hand a specific case.</summary>
        public void ForceVariantServer(CaseVariant variant)
        {
            if (!NetworkServer.active || variant == null) return;
            // Marking the body as handled and dropping any pending tier stops the timer and the
            // reel from granting over the forced case.
            this.handledThisBody = true;
            this.pendingTier = -1;
            RasputinCaseVariants.GrantServer(this.body, variant);
            if (this.body.master) opened[this.body.master] = (Run.instance ? Run.instance.stageClearCount : 0, variant.index);
        }

        private bool IsLocalPlayer => this.body.isPlayerControlled && this.body.hasEffectiveAuthority;

        private void Update()
        {
            if (!this.body) return;
            bool spinning = this.body.HasBuff(RasputinBuffs.caseSpinning);
            // Acts only on the buff's onset, so the gesture and HUD start once per spin.
            if (spinning && !this.wasSpinning)
            {
                this.PlayUnboxAnimation();
                if (this.IsLocalPlayer)
                {
                    if (this.hud) Destroy(this.hud.gameObject); // only one reel at a time
                    this.hud = CaseRouletteHUD.Show();
                }
            }
            this.wasSpinning = spinning;

            CaseVariant variant = RasputinCaseVariants.Current(this.body);
            int index = variant != null ? variant.index : -1;
            // The reveal runs only when the replicated variant index changes.
            if (index == this.shownVariant) return;
            this.shownVariant = index;
            if (variant == null) return;

            this.ApplyFinish(variant.tier);
            if (this.hud) this.hud.Resolve(variant.tier, variant);
            // The tier 2 reveal plays a different sound from the others.
            Util.PlaySound(variant.tier == 2 ? "Play_UI_item_land_tier3" : "Play_UI_chest_unlock", this.gameObject);
        }

        /// <summary>Debug only: open again on the next tick, for iterating on the roulette without waiting a stage.</summary>
        public void ForceOpen()
        {
            // With the record gone and the timer at zero, the next server tick takes the
            // fresh-roll path.
            if (this.body && this.body.master) opened.Remove(this.body.master);
            this.handledThisBody = false;
            this.timer = 0f;
        }

        private void OnDestroy()
        {
            if (this.hud) Destroy(this.hud.gameObject);
        }

        private void PlayUnboxAnimation()
        {
            Util.PlaySound("Play_UI_chest_unlock", this.gameObject);
            Animator animator = this.body.modelLocator && this.body.modelLocator.modelTransform ? this.body.modelLocator.modelTransform.GetComponent<Animator>() : null;
            if (!animator) return;
            int layer = animator.GetLayerIndex("Gesture, Override");
            // Plays only when the gesture layer is idle, so another gesture is not cut off.
            if (layer < 0 || !animator.GetCurrentAnimatorStateInfo(layer).IsName("BufferEmpty")) return;
            animator.SetFloat("Case.playbackRate", 1f);
            animator.CrossFadeInFixedTime("CaseOpen", 0.1f, layer);
        }

        private void ApplyFinish(int tier)
        {
            Material[] finishes = RasputinAssets.knifeFinishes;
            if (finishes == null || !this.body.modelLocator || !this.body.modelLocator.modelTransform) return;
            CharacterModel model = this.body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            if (!model) return;
            // Finishes are indexed by tier, so the array needs at least three entries.
            Material material = finishes[tier];
            for (int i = 0; i < model.baseRendererInfos.Length; i++)
            {
                Renderer renderer = model.baseRendererInfos[i].renderer;
                if (!renderer || renderer.name != "RasputinKnives") continue;
                // The default material is set so the model keeps the finish when it rebuilds, and
                // the shared material shows it at once.
                model.baseRendererInfos[i].defaultMaterial = material;
                renderer.sharedMaterial = material;
            }
            // Flags the model to rebuild its materials; it is skipped if the private field was not
            // found.
            if (materialsDirty != null) materialsDirty.SetValue(model, true);
        }
    }
}

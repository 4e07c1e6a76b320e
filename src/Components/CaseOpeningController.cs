using System.Collections.Generic;
using EvriNia.Survivors.Rasputin;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2Util = RoR2.Util;

namespace EvriNia.Survivors.Rasputin.Components
{
    // The item case. Once per stage, about 4s after spawn, the server rolls a
    // tier, spins the case and grants the matching tier buff.
    //
    // Once per stage per master: the master is what carries stages across a run,
    // so a new body on the same stage gets the recorded tier back instead of
    // another case.
    public class CaseOpeningController : MonoBehaviour
    {
        /// <summary>
        /// All three arrays are indexed by tier 0 to 2 and must stay in the same order.
        /// </summary>
        static readonly string[] TierNames = { "COMMON", "RARE", "LEGENDARY" };
        static readonly string[] TierColors = { "26FF73", "FF2E2E", "FFCC4D" };
        /// <summary>
        /// The array is rebuilt on each access, so it reads the current RasputinBuffs fields.
        /// </summary>
        static BuffDef[] TierBuffs => new BuffDef[]
        {
            RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary,
        };
        /// <summary>
        /// Private field found by reflection. It may be null, and ApplyFinish checks for that.
        /// </summary>
        static readonly System.Reflection.FieldInfo materialsDirty =
            typeof(CharacterModel).GetField("materialsDirty",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        // (stage, tier) per master — survives body respawns. Unopened = -1.
        static readonly Dictionary<CharacterMaster, (int, int)> opened = new Dictionary<CharacterMaster, (int, int)>();

        CharacterBody body;
        bool handledThisBody;
        float timer;
        int pendingTier = -1; // server-side: rolled, animation playing, grant on timeout
        float pendingDelay;
        /// <summary>
        /// -2 means nothing shown yet. Negative tiers never apply a finish.
        /// </summary>
        int shownTier = -2;
        bool wasSpinning;
        CaseRouletteHUD hud;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Counts down only on server ticks while the body is alive.
            timer = 4f;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
                return;

            if (pendingTier >= 0)
            {
                // The 3.2s delay is shorter than the 3.7s spin buff, so the grant lands and clears
                // the spin early.
                pendingDelay -= Time.fixedDeltaTime;
                if (pendingDelay <= 0f)
                    GrantResult();
                return;
            }
            if (handledThisBody)
                return;
            timer -= Time.fixedDeltaTime;
            if (timer > 0f)
                return;

            // Set before the check, so each body tries once, unless ForceOpen clears this.
            handledThisBody = true;
            int stage = Run.instance ? Run.instance.stageClearCount : 0;
            CharacterMaster master = body.master;
            // A body without a master is never recorded, so it always gets a fresh case.
            if (master && opened.TryGetValue(master, out (int, int) record) && record.Item1 == stage)
            {
                // Already unboxed this stage — respawn, revive, or a buff that
                // simply didn't survive the body change. Never a second case.
                if (record.Item2 >= 0)
                    body.AddBuff(TierBuffs[record.Item2]);
                return;
            }

            // Case open: roll (5% Legendary, 25% Rare, otherwise Common), spin,
            // grant when the delay runs out. Tier buffs left over from an
            // earlier case are cleared first.
            float roll = UnityEngine.Random.value;
            // Example: a roll of 0.04 gives Legendary, 0.2 gives Rare, and 0.5 gives Common.
            pendingTier = roll < 0.05f ? 2 : roll < 0.3f ? 1 : 0;
            pendingDelay = 3.2f;
            foreach (BuffDef buff in TierBuffs)
                while (body.HasBuff(buff))
                    body.RemoveBuff(buff);
            body.AddTimedBuff(RasputinBuffs.caseSpinning, 3.7f);
            if (master)
                opened[master] = (stage, -1);
        }

        // Spin over: land the tier buff and announce it in chat.
        void GrantResult()
        {
            int tier = pendingTier;
            pendingTier = -1;
            body.ClearTimedBuffs(RasputinBuffs.caseSpinning);
            // An untimed buff, so the tier lasts for the life of this body.
            body.AddBuff(TierBuffs[tier]);
            if (body.master)
                opened[body.master] = (Run.instance ? Run.instance.stageClearCount : 0, tier);

            Chat.SimpleChatMessage message = new Chat.SimpleChatMessage();
            // The name is escaped before it goes into the rich text. The color tag wraps the whole
            // line.
            message.baseToken = "<color=#" + TierColors[tier] + ">"
                + R2Util.EscapeRichTextForTextMeshPro(body.GetUserName()) + " unboxed a " + TierNames[tier] + " case!</color>";
            Chat.SendBroadcastChat(message);
        }

        // The case tier as the kit reads it.
        int CurrentTier()
        {
            return RasputinKit.CaseTier(body);
        }

        // Only the player with authority over this body sees the HUD.
        bool IsLocalPlayer => body.isPlayerControlled && body.hasEffectiveAuthority;

        void Update()
        {
            if (!body)
                return;

            // Spin start: play the unbox animation and, for the local player,
            // show a fresh HUD.
            bool spinning = body.HasBuff(RasputinBuffs.caseSpinning);
            // Spin start is read from the buff the server adds, so every copy plays the animation.
            if (spinning && !wasSpinning)
            {
                PlayUnboxAnimation();
                if (IsLocalPlayer)
                {
                    // A HUD left from an earlier spin is removed before a new one is shown.
                    if (hud)
                        Object.Destroy(hud.gameObject);
                    hud = CaseRouletteHUD.Show();
                }
            }
            wasSpinning = spinning;

            int tier = CurrentTier();
            // The finish and sound change only when the tier changes, not on every frame.
            if (tier == shownTier)
                return;
            shownTier = tier;
            if (tier < 0)
                return;

            // Show the new tier on the knives and the HUD.
            ApplyFinish(tier);
            if (hud)
                hud.Resolve(tier);
            R2Util.PlaySound(tier == 2 ? "Play_UI_item_land_tier3" : "Play_UI_chest_unlock", gameObject);
        }

        // Forget this master's case. On a surviving body the next FixedUpdate tick re-unboxes —
        // any lingering case tier buff is cleared first, so it genuinely re-rolls.
        public void ForceOpen()
        {
            if (body && body.master)
                opened.Remove(body.master);
            // With no master there is no record to remove, so only the local flags reset.
            handledThisBody = false;
            timer = 0f;
        }

        void OnDestroy()
        {
            if (hud)
                Object.Destroy(hud.gameObject);
        }

        // Plays only while the gesture layer is idle.
        void PlayUnboxAnimation()
        {
            R2Util.PlaySound("Play_UI_chest_unlock", gameObject);
            Animator anim = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<Animator>() : null;
            if (!anim)
                return;
            int layer = anim.GetLayerIndex("Gesture, Override");
            if (layer < 0 || !anim.GetCurrentAnimatorStateInfo(layer).IsName("BufferEmpty"))
                return;
            anim.SetFloat("Case.playbackRate", 1f);
            anim.CrossFadeInFixedTime("CaseOpen", 0.1f, layer);
        }

        // CharacterModel keeps its own material cache, so a sharedMaterial swap
        // alone gets stomped; the renderer info's default material is set too
        // and the model is marked dirty.
        void ApplyFinish(int tier)
        {
            // knifeFinishes is indexed by tier 0 to 2.
            if (RasputinAssets.knifeFinishes == null || !body.modelLocator || !body.modelLocator.modelTransform)
                return;
            CharacterModel model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            if (!model)
                return;
            Material finish = RasputinAssets.knifeFinishes[tier];
            for (int i = 0; i < model.baseRendererInfos.Length; i++)
            {
                Renderer mesh = model.baseRendererInfos[i].renderer;
                if (mesh && mesh.name == "RasputinKnives")
                {
                    model.baseRendererInfos[i].defaultMaterial = finish;
                    mesh.sharedMaterial = finish;
                }
            }
            // Without the field, the swap rests on the two assignments above.
            if (materialsDirty != null)
                materialsDirty.SetValue(model, true);
        }
    }
}

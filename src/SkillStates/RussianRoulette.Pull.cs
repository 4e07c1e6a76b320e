/*
 * Runs one pull of the roulette skill. OnEnter starts the gesture and the feedback's pull display
 * on every instance; the server alone takes the next streak count, rolls Blank, Bang or Golden
 * against Chambers, and publishes the result. At triggerTime the server applies it through
 * ResolveServer, which broadcasts a chat line and either extends or resets the streak. A blank
 * adds Adrenaline that grows with the streak. A bang fires a blast scaled by the Adrenaline lost
 * and the streak, then hurts the user, and a golden round strikes one enemy. OnExit resolves a
 * pull cut short before triggerTime.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;

namespace EvriNia.Survivors.Rasputin.SkillStates
{
    public partial class RussianRoulette : BaseSkillState
    {
        /// <summary>
        /// Outcome codes that Roll returns, PublishServer sends on and ResolveServer branches on.
        /// </summary>
        public const byte Blank = 0;
        public const byte Bang = 1;
        public const byte Golden = 2;

        public static float baseDuration = 0.75f;
        public static float triggerTime = 0.4f;
        /// <summary>Debug only: forces the next pull's outcome when 0/1/2. Consumed by Roll on the server; reset to -1 after.</summary>
        public static int debugForceOutcome = -1;

        private byte outcome;
        private int chambers;
        /// <summary>
        /// Position in the current streak, starting at 1; only the server sets it from the
        /// feedback.
        /// </summary>
        private int streak = 1;
        /// <summary>
        /// Ensures the outcome is applied once, whether FixedUpdate or OnExit gets there first.
        /// </summary>
        private bool resolved;
        private Components.RasputinRouletteFeedback feedback;

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(1f, false);
            PlayAnimation("Gesture, Override", "Roulette", "Roulette.playbackRate", baseDuration, 0f);
            Util.PlaySound("Play_bandit2_R_load", gameObject);

            feedback = GetComponent<Components.RasputinRouletteFeedback>();
            if (feedback)
            {
                // Runs on every instance, so the display starts before the server's result
                // arrives.
                feedback.BeginPull(Chambers(characterBody), RasputinKit.CaseTier(characterBody) == 2);
            }

            if (NetworkServer.active)
            {
                // The streak is taken before rolling; without feedback every pull counts as a
                // first pull.
                streak = feedback ? feedback.ServerNextStreak() : 1;
                chambers = Chambers(characterBody);
                outcome = Roll(characterBody);
                if (feedback) feedback.PublishServer(outcome, chambers);
            }
        }

        /// <summary>One live chamber in 6 minus the Adrenaline stacks, never fewer than one chamber. Also drives the UI.</summary>
        public static int Chambers(CharacterBody body)
        {
            int adrenaline = body ? body.GetBuffCount(RasputinBuffs.adrenaline) : 0;
            // For example, a chamber count of 6 with 2 Adrenaline stacks gives 4, and 9 stacks
            // still give 1.
            return Mathf.Max(1, RasputinStaticValues.rouletteChambers - adrenaline);
        }

        public static byte Roll(CharacterBody body)
        {
            // Debug-consume the forced outcome — fires once, then back to normal odds.
            if (debugForceOutcome >= 0)
            {
                byte forced = (byte)debugForceOutcome;
                debugForceOutcome = -1;
                return forced;
            }

            // Random.Range excludes its upper bound, so with 4 chambers only one value in four, 0,
            // is live.
            if (Random.Range(0, Chambers(body)) != 0) return Blank;
            // Legendary case: the live chamber holds a golden round instead of a BANG.
            if (RasputinKit.CaseTier(body) != 2) return Bang;
            return Golden;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the server resolves, at triggerTime; only the authority ends the state, at
            // baseDuration.
            if (NetworkServer.active && !resolved && fixedAge >= triggerTime) ResolveServer();
            if (isAuthority && fixedAge >= baseDuration) outer.SetNextStateToMain();
        }

        private void ResolveServer()
        {
            resolved = true;
            string name = Util.EscapeRichTextForTextMeshPro(characterBody.GetUserName());
            // The multiplier appears from the second pull of a streak on.
            string doubleNote = streak > 1 ? $"goes double or nothing <b>(x{streak})</b>" : "spins the cylinder";

            string msg;
            if (outcome == Blank)
            {
                int gained = ServerBlank();
                int total = characterBody.GetBuffCount(RasputinBuffs.adrenaline);
                // The gain can be less than ClickGain's value when the cap is reached.
                msg = $"<color=#C9CED8>{name} {doubleNote}... <b>*click*</b>  +{gained} Adrenaline (1 in {chambers}, now x{total})</color>";
            }
            else if (outcome == Bang)
            {
                float pct = ServerBang();
                // The coefficient is shown as a percentage: 2.5 reads as 250%.
                msg = $"<color=#FF4A4A>{name} {doubleNote}... <b>BANG!</b>  The shot explodes for {Mathf.RoundToInt(pct * 100f)}% (1 in {chambers})</color>";
            }
            else
            {
                ServerGolden();
                msg = "<color=#FFCC4D>" + name + " " + doubleNote + "... <b>GOLDEN ROUND!</b></color>";
            }

            // A blank keeps the streak going; a bang or a golden round resets it.
            if (outcome == Blank) feedback?.ServerClicked(streak); else feedback?.ServerResetStreak();
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = msg });
        }

        /// <summary>Adrenaline gained on a blank pull by the Nth pull of a streak: doubles each pull, up to 8.</summary>
        public static int ClickGain(int streak) => 1 << Mathf.Clamp(streak - 1, 0, 3);

        /// <summary>Bang blast damage coefficient: grows with the Adrenaline lost and multiplies by the streak.</summary>
        public static float BlastCoefficient(int adrenalineLost, int streak) => (RasputinStaticValues.rouletteBlastCoefficient + RasputinStaticValues.rouletteBlastPerAdrenaline * adrenalineLost) * Mathf.Max(1, streak);

        private int ServerBlank()
        {
            int current = characterBody.GetBuffCount(RasputinBuffs.adrenaline);
            // ClickGain gives 1, 2, 4 and then 8 for streaks 1 to 4 and beyond; streak 3 with 5
            // stacks adds 4, capped at adrenalineMaxStacks.
            int target = Mathf.Min(current + ClickGain(streak), RasputinStaticValues.adrenalineMaxStacks);
            // Clearing and re-adding every stack gives them all a fresh adrenalineDuration.
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);
            for (int i = 0; i < target; i++)
            {
                characterBody.AddTimedBuff(RasputinBuffs.adrenaline, RasputinStaticValues.adrenalineDuration);
            }
            return target - current;
        }

        private float ServerBang()
        {
            int current = characterBody.GetBuffCount(RasputinBuffs.adrenaline);
            // Read before ServerSelfShot clears Adrenaline, so the blast scales with the stacks
            // about to be lost.
            float coefficient = BlastCoefficient(current, streak);

            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * coefficient,
                baseForce = 1500f,
                bonusForce = Vector3.up * 600f,
                radius = RasputinStaticValues.rouletteBlastRadius,
                position = characterBody.corePosition,
                falloffModel = BlastAttack.FalloffModel.None,
                procCoefficient = 1f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericSpecial,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();

            if (RasputinAssets.rouletteBlastEffect) EffectManager.SpawnEffect(RasputinAssets.rouletteBlastEffect, new EffectData { origin = characterBody.corePosition, scale = RasputinStaticValues.rouletteBlastRadius }, true);
            // Runs after the blast so the coefficient above has used the stacks before they are
            // cleared.
            ServerSelfShot();
            return coefficient;
        }

        // The punishment for a BANG: Adrenaline zeroed, a short unkillable window, and 25% max HP taken.
        private void ServerSelfShot()
        {
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);
            // The unkillable buff starts before the damage, and NonLethal also keeps the self-shot
            // from killing.
            characterBody.AddTimedBuff(RasputinBuffs.unkillable, RasputinStaticValues.unkillableDuration);
            HealthComponent health = characterBody.healthComponent;
            if (health)
            {
                // With no attacker and a proc coefficient of 0, no on-hit effects come from this
                // damage.
                health.TakeDamage(new DamageInfo
                {
                    attacker = null,
                    inflictor = gameObject,
                    damage = health.fullCombinedHealth * RasputinStaticValues.rouletteSelfDamageFraction,
                    crit = false,
                    procCoefficient = 0f,
                    position = characterBody.corePosition,
                    force = Vector3.zero,
                    damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.BypassBlock,
                    damageColorIndex = DamageColorIndex.Default,
                });
            }
        }

        private void ServerGolden()
        {
            // Adrenaline is spent even when no target is found below.
            characterBody.ClearTimedBuffs(RasputinBuffs.adrenaline);

            // Without an aimed target, fall back to the nearest enemy within 60 m.
            HurtBox target = RasputinTargeting.AimedEnemy(characterBody, GetAimRay(), RasputinStaticValues.goldenRoundRange, 30f);
            // The nearest-enemies query is asked for one result, and the first is taken.
            if (!target) target = RasputinTargeting.NearbyEnemies(characterBody, characterBody.corePosition, RasputinStaticValues.goldenRoundRange, 1).FirstOrDefault();
            if (!target || !target.healthComponent) return;

            Vector3 victim = target.transform.position;
            DamageInfo damage = new DamageInfo
            {
                attacker = gameObject,
                inflictor = gameObject,
                damage = damageStat * RasputinStaticValues.goldenRoundCoefficient,
                crit = RollCrit(),
                procCoefficient = 1f,
                position = victim,
                force = (victim - characterBody.corePosition).normalized * 2000f,
                damageType = DamageTypeCombo.GenericSpecial,
                damageColorIndex = DamageColorIndex.Default,
            };
            target.healthComponent.TakeDamage(damage);
            // These calls let on-hit effects run for the direct TakeDamage call above.
            GlobalEventManager.instance.OnHitEnemy(damage, target.healthComponent.gameObject);
            GlobalEventManager.instance.OnHitAll(damage, target.healthComponent.gameObject);

            Ray ray = GetAimRay();
            // The tracer starts a little ahead of the aim origin, shifted sideways and slightly
            // down.
            Vector3 muzzle = ray.origin + ray.direction * 1.1f + Vector3.Cross(Vector3.up, ray.direction).normalized * 0.25f - Vector3.up * 0.15f;
            if (RasputinAssets.goldenTracerEffect) EffectManager.SpawnEffect(RasputinAssets.goldenTracerEffect, new EffectData { origin = victim, start = muzzle }, true);
            if (RasputinAssets.executeEffect) EffectManager.SpawnEffect(RasputinAssets.executeEffect, new EffectData { origin = victim, scale = 1f }, true);
        }

        public override void OnExit()
        {
            // Applies a pull that was interrupted before triggerTime, unless the state machine is
            // being torn down.
            if (NetworkServer.active && !resolved && !outer.destroying) ResolveServer();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only priority-skill interrupts can cut the pull before triggerTime; after that,
            // anything can.
            return fixedAge < triggerTime ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}

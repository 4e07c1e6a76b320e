/*
 * Server-side hooks and helpers for a knife-embedding kit. Init reserves a modded damage type and
 * subscribes to the damage-dealt event and the TakeDamage hook, and neither handler fires until it
 * has run. When damage lands, an inflictor carrying RasputinEmbedOnHit adds embedded stacks to the
 * victim. A hit tagged with RipType, or from an inflictor carrying RasputinRipOnHit, calls Rip,
 * which turns every embedded stack into one burst of damage. The TakeDamage hook acts on buffs:
 * unkillable makes hits non-lethal, and flashed, which Flash applies along with a stun, turns
 * enemy hits into crits. Each method that changes game state returns early unless NetworkServer is
 * active.
 */
using System;
using System.Linq;
using R2API;
using RoR2;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;
using EvriNia.Survivors.Rasputin.Components;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinKit
    {
        /// <summary>
        /// Unset until Init runs. OnServerDamageDealt treats any DamageInfo carrying this modded
        /// type as a rip trigger.
        /// </summary>
        public static DamageAPI.ModdedDamageType RipType;

        public static void Init()
        {
            // The type is reserved before the handlers are attached, so RipType is valid by the
            // time any damage reaches them.
            RipType = DamageAPI.ReserveDamageType();
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
        }

        /// <summary>
        /// Checks from the highest tier down, so a body holding several case buffs reports the best
        /// one. For example, common and rare together give 1. The result indexes
        /// RasputinAssets.knifeFinishes in the knife finish keeper.
        /// </summary>
        public static int CaseTier(CharacterBody body)
        {
            if (!body)
            {
                return -1;
            }

            if (body.HasBuff(RasputinBuffs.caseLegendary))
            {
                return 2;
            }

            if (body.HasBuff(RasputinBuffs.caseRare))
            {
                return 1;
            }

            if (body.HasBuff(RasputinBuffs.caseCommon))
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// A buff already present has its timer reset rather than getting a second stack. Repeated
        /// calls therefore keep one stack alive for duration seconds from the latest call.
        /// </summary>
        public static void RefreshTimedBuff(CharacterBody body, BuffDef buff, float duration)
        {
            if (!NetworkServer.active || !body || !buff)
            {
                return;
            }

            if (body.HasBuff(buff))
            {
                body.SetTimedBuffDurationIfPresent(buff, duration, false);
                return;
            }

            body.AddTimedBuff(buff, duration);
        }

        /// <summary>
        /// Edits the DamageInfo in place before the original TakeDamage runs, so the original sees
        /// the changed flags.
        /// </summary>
        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo info)
        {
            if (NetworkServer.active && self && self.body && info != null)
            {
                if (RasputinBuffs.unkillable && self.body.HasBuff(RasputinBuffs.unkillable))
                {
                    // The NonLethal flag lets the hit land but keeps it from killing the body.
                    info.damageType |= DamageType.NonLethal;
                }

                // Only non-crit hits that have an attacker are upgraded, and out-of-bounds damage
                // is left alone.
                if (RasputinBuffs.flashed && !info.crit && self.body.HasBuff(RasputinBuffs.flashed)
                    && info.attacker && (info.damageType & DamageType.OutOfBounds) == 0)
                {
                    TeamComponent attacker = info.attacker.GetComponent<TeamComponent>();
                    // The team comparison keeps self and friendly damage from becoming crits. An
                    // attacker with no TeamComponent leaves crit unchanged.
                    if (attacker && self.body.teamComponent && attacker.teamIndex != self.body.teamComponent.teamIndex)
                    {
                        info.crit = true;
                    }
                }
            }

            // Runs outside the server check, so on clients, or with missing inputs, damage passes
            // through untouched.
            orig(self, info);
        }

        /// <summary>
        /// The rip damage dealt by Rip uses the attacker's own object as inflictor and carries no
        /// RipType. It therefore does not start another rip unless that object itself carries
        /// RasputinRipOnHit.
        /// </summary>
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageInfo == null)
            {
                return;
            }

            CharacterBody victim = report.victimBody;
            // A victim killed by this hit gets neither new stacks nor a rip.
            if (!victim || !report.victim || !report.victim.alive)
            {
                return;
            }

            DamageInfo info = report.damageInfo;
            GameObject inflictor = info.inflictor;
            if (inflictor)
            {
                // Embedding happens before the rip check, so a projectile carrying both components
                // rips its own fresh stacks too.
                RasputinEmbedOnHit embed = inflictor.GetComponent<RasputinEmbedOnHit>();
                if (embed)
                {
                    Embed(victim, embed.stacks);
                }
            }

            // An attacker body is required because rip damage scales off attacker.damage.
            bool rip = (DamageAPI.HasModdedDamageType(info, RipType) || (inflictor && inflictor.GetComponent<RasputinRipOnHit>()))
                && report.attackerBody;
            if (rip)
            {
                Rip(victim, report.attackerBody, info.crit, info.damageType.damageSource);
            }
        }

        /// <summary>
        /// Adds stacks one at a time, each capped at embedMaxStacks. Three stacks on a victim
        /// already at 9 therefore end at 10. A stacks value of zero or less adds nothing.
        /// </summary>
        public static void Embed(CharacterBody victim, int stacks)
        {
            if (!NetworkServer.active || !victim || !RasputinBuffs.embedded)
            {
                return;
            }

            for (int i = 0; i < stacks; i++)
            {
                victim.AddTimedBuff(RasputinBuffs.embedded, RasputinStaticValues.embedDuration, RasputinStaticValues.embedMaxStacks);
            }
        }

        /// <summary>
        /// Returns how many stacks were consumed, or 0 when nothing happened.
        /// </summary>
        public static int Rip(CharacterBody victim, CharacterBody attacker, bool crit, DamageSource source)
        {
            if (!NetworkServer.active || !victim || !attacker || !RasputinBuffs.embedded)
            {
                return 0;
            }

            int stacks = victim.GetBuffCount(RasputinBuffs.embedded);
            if (stacks <= 0)
            {
                return 0;
            }

            // Stacks left after the timed clear, such as any added without a timer, are zeroed
            // directly, so a rip always empties the victim.
            victim.ClearTimedBuffs(RasputinBuffs.embedded);
            if (victim.GetBuffCount(RasputinBuffs.embedded) > 0)
            {
                victim.SetBuffCount(RasputinBuffs.embedded.buffIndex, 0);
            }

            // The stacks are already removed and counted even if the victim can no longer take
            // damage.
            HealthComponent health = victim.healthComponent;
            if (!health || !health.alive)
            {
                return stacks;
            }

            // Copies the triggering hit's damage source, so the rip counts toward the same skill
            // slot.
            DamageTypeCombo combo = DamageType.Generic;
            combo.damageSource = source;
            // Damage is stacks × ripDamageCoefficientPerKnife × attacker damage. For example, 5
            // stacks × 1 × 12 gives 60.
            DamageInfo damageInfo = new DamageInfo
            {
                attacker = attacker.gameObject,
                inflictor = attacker.gameObject,
                damage = stacks * RasputinStaticValues.ripDamageCoefficientPerKnife * attacker.damage,
                crit = crit,
                procCoefficient = RasputinStaticValues.ripProcCoefficient,
                position = victim.corePosition,
                force = Vector3.zero,
                damageColorIndex = DamageColorIndex.Void,
                damageType = combo,
            };
            // TakeDamage alone does not run on-hit item effects, so OnHitEnemy and OnHitAll are
            // called here, and they use the 0.5 rip proc coefficient.
            health.TakeDamage(damageInfo);
            if (GlobalEventManager.instance)
            {
                GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
            }

            if (RasputinAssets.ripHitEffect)
            {
                EffectManager.SpawnEffect(RasputinAssets.ripHitEffect, new EffectData { origin = victim.corePosition, scale = victim.radius }, true);
            }
            if (RasputinAssets.ripTracerEffect)
            {
                // At most four tracers are drawn, so 10 stacks still draw 4.
                int tracers = Mathf.Min(stacks, 4);
                for (int i = 0; i < tracers; i++)
                {
                    // Tracer start points are scattered within 60% of the victim's radius around
                    // its core.
                    Vector3 point = victim.corePosition + (UnityEngine.Random.insideUnitSphere * victim.radius * 0.6f);
                    EffectManager.SpawnEffect(RasputinAssets.ripTracerEffect, new EffectData
                    {
                        origin = attacker.corePosition,
                        start = point,
                    }, true);
                }
            }
            if (RasputinAssets.ripSound)
            {
                EffectManager.SimpleSoundEffect(RasputinAssets.ripSound.index, victim.corePosition, true);
            }

            return stacks;
        }

        /// <summary>
        /// Returns the number of enemy bodies flashed.
        /// </summary>
        public static int Flash(Vector3 center, TeamIndex team)
        {
            if (!NetworkServer.active)
            {
                return 0;
            }

            int flashed = 0;
            // Distances are compared squared to avoid square roots. With the current values,
            // blast2 is 64 and range2 is 1600.
            float blast2 = RasputinStaticValues.flashBlastRadius * RasputinStaticValues.flashBlastRadius;
            float facingAngle = RasputinStaticValues.flashFacingAngle;
            float range2 = RasputinStaticValues.flashRange * RasputinStaticValues.flashRange;
            var bodies = CharacterBody.readOnlyInstancesList;
            for (int i = bodies.Count - 1; i >= 0; i--)
            {
                CharacterBody body = bodies[i];
                // Dead bodies, bodies without a team, and members of the thrower's own team are
                // skipped.
                if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent || body.teamComponent.teamIndex == team)
                {
                    continue;
                }

                // Measures from the aim origin, used as eye height, when an input bank exists,
                // otherwise from the core.
                Vector3 eyes = body.inputBank ? body.inputBank.aimOrigin : body.corePosition;
                Vector3 toCenter = center - eyes;
                float distance2 = toCenter.sqrMagnitude;
                if (distance2 > range2)
                {
                    continue;
                }

                // Inside the blast radius a body is always flashed. Between 8 and 40 units it must
                // face within 80 degrees of the center and have a clear line of sight.
                if (distance2 > blast2)
                {
                    Vector3 forward = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
                    if (Vector3.Angle(forward, toCenter) > facingAngle)
                    {
                        continue;
                    }

                    // The linecast ends half a unit short of the center on the viewer's side, so
                    // geometry right at the center point does not count as blocking.
                    Vector3 sample = center - toCenter.normalized * 0.5f;
                    if (Physics.Linecast(eyes, sample, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        continue;
                    }
                }

                RefreshTimedBuff(body, RasputinBuffs.flashed, RasputinStaticValues.flashedDuration);
                SetStateOnHurt ssoh = body.GetComponent<SetStateOnHurt>();
                // The flashed buff is applied regardless, but a stun happens only where
                // SetStateOnHurt allows one.
                if (ssoh && ssoh.canBeStunned)
                {
                    ssoh.SetStun(RasputinStaticValues.flashStunDuration);
                }
                // Counts every flashed body, stunned or not.
                flashed++;
            }

            return flashed;
        }
    }
}

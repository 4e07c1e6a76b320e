/*
 * Console commands that act on the first local user's master and body. They spawn and kill
 * monsters, force case variants, skills and loadouts, simulate aim and movement input, and dump
 * stats, animator, buff and chat state as text. Each public command takes at most one string
 * argument, splits it on commas when it needs several values, and returns a status line, so a
 * missing master or body shows up as text. LocalMaster and LocalBody are looked up again on every
 * call, so commands follow whichever body is current after a respawn. Move and AimAt store aim,
 * move and sprint overrides in static fields, and hooks installed once by HookAim reapply them
 * every frame until they are cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using EntityStates;
using EvriNia.Survivors.Rasputin.SkillStates;
using RoR2;
using RoR2.Navigation;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvriNia.Survivors.Rasputin.Components
{
    // Console tooling for driving and inspecting the survivor during development. Every entry
    // point reports back through a return string.
    public static class RasputinDev
    {
        static CharacterMaster LocalMaster()
        {
            // The lookup runs fresh on every call, so nothing is cached across respawns or scene
            // changes; with no local user, both this and LocalBody return null.
            LocalUser src = LocalUserManager.GetFirstLocalUser();
            return src == null ? null : src.cachedMaster;
        }

        static CharacterBody LocalBody()
        {
            return LocalMaster()?.GetBody();
        }

        //=== run-end trace (diagnostic) ===
        // Logs every game-over start and every player master disable/destroy with a stack trace.
        static bool watchingGameOver;
        public static string WatchGameOver()
        {
            if (watchingGameOver) return "already watching";
            watchingGameOver = true;
            // Each hook logs before calling orig, so the game's own behaviour is unchanged and the
            // stack trace shows the caller that triggered the event.
            On.RoR2.Run.BeginGameOver += (orig, self, ending) =>
            {
                Log.Warning($"BeginGameOver({(ending ? ending.cachedName : "null")}) {GameState()}\n" + Environment.StackTrace);
                orig(self, ending);
            };
            On.RoR2.PlayerCharacterMasterController.OnDisable += (orig, self) =>
            {
                Log.Warning($"PlayerCharacterMasterController.OnDisable on {self.name} active={self.gameObject.activeInHierarchy} enabled={self.enabled}\n" + Environment.StackTrace);
                orig(self);
            };
            On.RoR2.CharacterMaster.OnDestroy += (orig, self) =>
            {
                // Only masters with a player controller are logged, so the many monster masters
                // destroyed during a run stay out of the trace.
                if (self.playerCharacterMasterController)
                    Log.Warning($"player CharacterMaster.OnDestroy {self.name}\n" + Environment.StackTrace);
                orig(self);
            };
            return "watching BeginGameOver + player master disable/destroy";
        }

        // ---- FlipDash knife toggle ----
        // "off" makes FlipDash skip its knives; anything else turns them back on.
        public static string DashKnives(string arg)
        {
            // Null, empty or any word other than "off" (for example "OFF " after trimming and
            // lowering) leaves the knives on.
            FlipDash.debugNoKnives = ((arg ?? "").Trim().ToLowerInvariant() == "off");
            return $"dash knives {(FlipDash.debugNoKnives ? "off" : "on")}";
        }

        /// <summary>
        /// Builds one line with the run flags followed by a " | " section per player controller;
        /// WatchGameOver also appends it to its game-over log.
        /// </summary>
        public static string GameState()
        {
            Run run = Run.instance;
            StringBuilder sb = new StringBuilder();
            sb.Append("run=").Append(run ? "yes" : "no");
            if (run)
                sb.Append(" gameOver=").Append(run.isGameOverServer)
                  .Append(" living=").Append(run.livingPlayerCount)
                  .Append(" participating=").Append(run.participatingPlayerCount);
            foreach (PlayerCharacterMasterController pcmc in PlayerCharacterMasterController.instances)
            {
                CharacterMaster m = pcmc.master;
                // A controller can exist without a master or body during transitions, so each
                // lookup falls back to a placeholder instead of dereferencing.
                CharacterBody b = m ? m.GetBody() : null;
                sb.Append(" | ").Append(m ? m.name : "no master")
                  .Append(" body=").Append(b ? b.name : "none")
                  .Append(" deadOut=").Append(m && m.IsDeadAndOutOfLivesServer())
                  .Append(" connected=").Append(pcmc.isConnected);
            }
            return sb.ToString();
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Numeric arguments are parsed with the invariant culture, so "1.5" reads the same on any
        /// system locale; text that is not a number throws here.
        /// </summary>
        static float F(string s) { return float.Parse(s.Trim(), Inv); }
        static GenericSkill Slot(CharacterBody body, string slot)
        {
            SkillLocator skills = body ? body.skillLocator : null;
            if (!skills) return null;
            // Only the four slot words are recognised after trimming and lowering; anything else,
            // including null, yields null, which callers report as "no slot".
            switch ((slot ?? "").Trim().ToLowerInvariant())
            {
                case "primary": return skills.primary;
                case "secondary": return skills.secondary;
                case "utility": return skills.utility;
                case "special": return skills.special;
                default: return null;
            }
        }

        //=== run / scene prep ===
        // Swaps the local master to the Rasputin prefab with the given skin index and respawns it.
        public static string BecomeRasputin(string arg)
        {
            CharacterMaster master = LocalMaster();
            GameObject prefab = BodyCatalog.FindBodyPrefab("RasputinBody");
            if (!master || !prefab) return "no master or RasputinBody prefab";
            // An empty argument selects skin 0; otherwise the text must parse as an unsigned
            // integer, for example "2" gives skin index 2.
            uint skinIndex = string.IsNullOrWhiteSpace(arg) ? 0u : uint.Parse(arg.Trim(), Inv);
            // The skin is written into the master's loadout before the respawn below, so the new
            // body is built with it.
            master.loadout.bodyLoadoutManager.SetSkinIndex(BodyCatalog.FindBodyIndex(prefab), skinIndex);
            CharacterBody body = master.GetBody();
            // The respawn point and facing come from the current body, or from the world origin
            // and identity rotation when the master has no body.
            Vector3 foot = body ? body.footPosition : Vector3.zero;
            Quaternion rotation = body ? body.transform.rotation : Quaternion.identity;
            master.bodyPrefab = prefab;
            CharacterBody nb = master.Respawn(foot, rotation, false);
            return $"respawned as {(nb ? nb.name : "null")} skin {skinIndex}";
        }

        //=== arena ===
        public static string SpawnEnemies(string arg)
        {
            // A non-numeric or missing argument spawns 4 Lemurians; monsters appear 14 units in
            // front of the player.
            int n; return SpawnMasters("LemurianMaster", int.TryParse(arg, out n) ? n : 4, 14f);
        }

        // arg = "MasterName,count,distance" (all but name optional).
        public static string SpawnEnemy(string arg)
        {
            string[] arr = (arg ?? "").Split(',');
            // An empty first field falls back to LemurianMaster; the count defaults to 1 and the
            // distance to 14, so "Foo,3" spawns three of Foo at 14 units.
            string master = arr.Length > 0 && arr[0].Length > 0 ? arr[0].Trim() : "LemurianMaster";
            int n = arr.Length > 1 ? int.Parse(arr[1].Trim(), Inv) : 1;
            float dist = arr.Length > 2 ? F(arr[2]) : 14f;
            return SpawnMasters(master, n, dist);
        }

        static string SpawnMasters(string masterName, int n, float distance)
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            GameObject prefab = MasterCatalog.FindMasterPrefab(masterName);
            if (!prefab) return "no master prefab " + masterName;
            // A count of zero or less skips the loop and still reports "spawned 0".
            for (int i = 0; i < n; i++)
            {
                // Spreads the spawns over an 80 degree fan centred on the body's forward; for n=4
                // the yaw offsets are -40, about -13.3, about 13.3 and 40 degrees, and for n=2
                // they are -40 and 40.
                Vector3 offset = Quaternion.Euler(0f, -40f + 80f * i / Mathf.Max(1, n - 1), 0f) * body.transform.forward * distance;
                // With a single spawn the fan formula would put it at -40 degrees, so it is placed
                // straight ahead instead.
                if (n == 1) offset = body.transform.forward * distance;
                new MasterSummon
                {
                    // Each spawn is lifted one unit off the ground, faces back toward the player
                    // through LookRotation(-offset), and joins the monster team even past the team
                    // member limit.
                    masterPrefab = prefab,
                    position = body.footPosition + offset + Vector3.up,
                    rotation = Quaternion.LookRotation(-offset),
                    teamIndexOverride = TeamIndex.Monster,
                    ignoreTeamMemberLimit = true,
                }.Perform();
            }
            return $"spawned {n} {masterName}";
        }

        public static string KillEnemies()
        {
            int count = 0;
            // The loop runs over a copied array, so it does not enumerate the live body list while
            // kills are issued; only living monster-team bodies are counted.
            foreach (CharacterBody b in CharacterBody.readOnlyInstancesList.ToArray())
                if (b && b.teamComponent && b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent && b.healthComponent.alive)
                { b.healthComponent.Suicide(); count++; }
            return "killed " + count;
        }

        // Opens a case immediately through the body's case controller.
        public static string ForceCase()
        {
            CharacterBody body = LocalBody();
            CaseOpeningController controller = body ? body.GetComponent<CaseOpeningController>() : null;
            if (!controller) return "no case controller";
            // The controller decides what opening the case means; this command only checks that
            // the body has one.
            controller.ForceOpen();
            return "case forced";
        }

        // Pins the body to a given case variant.
        // arg = "tier[,index]" or a variant name.
        public static string SetCaseTier(string arg)
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            // A null argument is treated as "0", which selects the first tier-0 variant.
            string[] arr = (arg ?? "0").Split(',');
            CaseVariant v;
            int tier;
            // A numeric first field picks by tier and index, and both are clamped: "5,9" becomes
            // tier 2 and the last variant of that tier's group. Any other text is matched against
            // variant names, ignoring case.
            if (int.TryParse(arr[0].Trim(), NumberStyles.Integer, Inv, out tier))
            {
                CaseVariant[] group = RasputinCaseVariants.OfTier(Mathf.Clamp(tier, 0, 2));
                int pick = arr.Length > 1 ? int.Parse(arr[1].Trim(), Inv) : 0;
                v = group[Mathf.Clamp(pick, 0, group.Length - 1)];
            }
            else
            {
                v = RasputinCaseVariants.All.FirstOrDefault(x => string.Equals(x.name, arg.Trim(), StringComparison.OrdinalIgnoreCase));
                if (v == null) return "no variant " + arg;
            }
            CaseOpeningController controller = body.GetComponent<CaseOpeningController>();
            // With a case controller, the variant goes through the controller; without one, it is
            // granted straight to the body.
            if (controller) controller.ForceVariantServer(v);
            else RasputinCaseVariants.GrantServer(body, v);
            // Stats are recalculated right away so that the Stats() text appended below already
            // reflects the new variant.
            body.RecalculateStats();
            return $"case {RasputinCaseVariants.TierNames[v.tier]} {v.name} ({v.StatText(", ")}) | {Stats()}";
        }

        // Every stat the case system can change, in one line.
        public static string Stats()
        {
            // Formats a skill as maxStock "x" recharge interval, for example "2x4.00s", or "-"
            // when the slot is empty.
            string Skill(GenericSkill s)
            {
                if (!s) return "-";
                return s.maxStock + "x" + s.finalRechargeInterval.ToString("F2", Inv) + "s";
            }

            CharacterBody b = LocalBody();
            if (!b) return "no body";
            SkillLocator sk = b.skillLocator;
            return "dmg=" + b.damage.ToString("F1", Inv)
                 + " as=" + b.attackSpeed.ToString("F2", Inv)
                 + " ms=" + b.moveSpeed.ToString("F2", Inv)
                 + " crit=" + b.crit.ToString("F0", Inv)
                 + " bleed=" + b.bleedChance.ToString("F0", Inv)
                 + " armor=" + b.armor.ToString("F0", Inv)
                 + " hp=" + b.maxHealth.ToString("F0", Inv)
                 + " regen=" + b.regen.ToString("F2", Inv)
                 + " jumps=" + b.maxJumpCount
                 + " sec=" + (sk ? Skill(sk.secondary) : "-")
                 + " util=" + (sk ? Skill(sk.utility) : "-")
                 + " spec=" + (sk ? Skill(sk.special) : "-")
                 + " variant=" + (RasputinCaseVariants.Current(b)?.name ?? "none")
                 + " tier=" + RasputinKit.CaseTier(b).ToString();
        }

        //=== input sim ===
        public static string UseSkill(string slot)
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            GenericSkill s = Slot(body, slot);
            if (!s) return "no slot " + slot;
            string def = s.skillDef ? s.skillDef.skillName : "null";
            // The interpolated parts are evaluated left to right, so ready reports the state
            // before ExecuteIfReady runs.
            return $"{slot} ({def}) ready={s.IsReady()} executed={s.ExecuteIfReady()}";
        }

        // Turns god mode off before using the skill.
        public static string UseSkillNoGod(string slot)
        {
            CharacterBody body = LocalBody();
            // God mode is cleared before the skill fires, so any self-damage or death from it can
            // be observed.
            if (body && body.healthComponent) body.healthComponent.godMode = false;
            return UseSkill(slot) + " (god mode off)";
        }

        public static string ResetCooldowns()
        {
            CharacterBody b = LocalBody();
            if (!b || !b.skillLocator) return "no body";
            b.skillLocator.ResetSkills();
            return "skills reset";
        }

        // slot,variant -- variant is a skillDef name or a zero-based index into the family.
        public static string SetSkill(string arg)
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            // Changes only the live body's skill slot; the master's loadout is untouched, so a
            // respawn restores the loadout's choice.
            string[] arr = (arg ?? "").Split(',');
            if (arr.Length < 2) return "usage: slot,variant";
            GenericSkill slot = Slot(body, arr[0]);
            if (!slot || !slot.skillFamily) return "no slot " + arr[0];
            string key = arr[1].Trim();
            SkillDef def = FindVariant(slot.skillFamily, key);
            if (!def) return "no variant " + arr[1];
            slot.SetBaseSkill(def);
            return arr[0] + " -> " + def.skillName;
        }

        // Writes the choice into the master's loadout and respawns the body if there is one.
        public static string SelectLoadout(string arg)
        {
            // Unlike SetSkill, this persists in the master's loadout, so the choice survives later
            // respawns.
            CharacterMaster master = LocalMaster();
            CharacterBody body = master ? master.GetBody() : null;
            GameObject prefab = BodyCatalog.FindBodyPrefab("RasputinBody");
            if (!master || !prefab) return "no master or prefab";
            string[] arr = (arg ?? "").Split(',');
            if (arr.Length < 2) return "usage: slot,variant";
            // Slots are resolved on the body prefab, not the live body, because the loadout
            // indexes skills by the prefab's component layout.
            SkillLocator sl = prefab.GetComponent<SkillLocator>();
            GenericSkill slot;
            switch (arr[0].Trim().ToLowerInvariant())
            {
                case "primary": slot = sl.primary; break;
                case "secondary": slot = sl.secondary; break;
                case "utility": slot = sl.utility; break;
                // Any slot word other than primary, secondary or utility selects the special slot.
                default: slot = sl.special; break;
            }
            // The slot's position among the prefab's GenericSkill components is passed as the
            // loadout's skill slot index.
            int slotIndex = System.Array.IndexOf(prefab.GetComponents<GenericSkill>(), slot);
            SkillFamily family = slot.skillFamily;
            SkillDef def = FindVariant(family, arr[1].Trim());
            if (slotIndex < 0 || !def) return "bad slot/variant";
            // The loadout stores the variant as its position in the family, so the chosen SkillDef
            // is mapped back to that index.
            uint variantIndex = (uint)System.Array.FindIndex(family.variants, v => v.skillDef == def);

            // A fresh Loadout is filled from the master's and edited, and the edited copy is then
            // handed to SetLoadoutServer.
            Loadout loadout = new Loadout();
            master.loadout.Copy(loadout);
            loadout.bodyLoadoutManager.SetSkillVariant(BodyCatalog.FindBodyIndex("RasputinBody"), slotIndex, variantIndex);
            master.SetLoadoutServer(loadout);
            // Only an existing body is respawned in place with the new loadout; with no body, the
            // choice takes effect on the next spawn.
            if (body)
            {
                CharacterBody nb = master.Respawn(body.footPosition, body.transform.rotation, false);
                return $"loadout {arr[0]}={def.skillName}, respawned {(nb ? nb.name : "null")}";
            }
            return $"loadout {arr[0]}={def.skillName}";
        }

        static SkillDef FindVariant(SkillFamily family, string key)
        {
            int idx;
            // Numeric keys are always treated as indices: "1" selects the second variant, while
            // "-1" or an index past the end returns null. This means a skill whose name is all
            // digits can only be reached by position.
            if (int.TryParse(key, NumberStyles.Integer, Inv, out idx))
                return idx < 0 || idx >= family.variants.Length ? null : family.variants[idx].skillDef;
            // Otherwise the key is matched exactly (case-sensitive) against skillName, skipping
            // variants without a SkillDef.
            return family.variants.Select(v => v.skillDef).FirstOrDefault(d => d && d.skillName == key);
        }

        public static string Skills()
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            StringBuilder sb = new StringBuilder();
            foreach (string s in new[] { "primary", "secondary", "utility", "special" })
            {
                GenericSkill g = Slot(body, s);
                if (g)
                    sb.Append(s).Append('=').Append(g.skillDef ? g.skillDef.skillName : "null")
                      .Append(" stock=").Append(g.stock).Append('/').Append(g.maxStock)
                      .Append(" ready=").Append(g.IsReady()).Append(" | ");
            }
            RasputinTracker rt = body.GetComponent<RasputinTracker>();
            // The tracker section is added only when the body carries a RasputinTracker; the
            // target is named by its health component's object.
            if (rt)
            {
                HurtBox t = rt.GetTrackingTarget();
                sb.Append("tracker enabled=").Append(rt.enabled)
                  .Append(" target=").Append(t && t.healthComponent ? t.healthComponent.name : "none");
            }
            return sb.ToString();
        }

        //=== aim / move ===
        // Turns the body to face the nearest enemy on the horizontal plane.
        public static string FaceEnemies()
        {
            CharacterBody body = LocalBody();
            // Uses the first enemy that NearbyEnemies returns within 80 units of the body's core.
            HurtBox e = body
                ? RasputinTargeting.NearbyEnemies(body, body.corePosition, 80f, 1).FirstOrDefault()
                : null;
            if (!e || !body.characterDirection) return "no enemy";
            Vector3 want = (e.transform.position - body.transform.position);
            // The height difference is dropped so the body only turns around the vertical axis and
            // never tilts toward targets above or below.
            want.y = 0f;
            body.characterDirection.forward = want.normalized;
            return "facing " + e.healthComponent.body.name;
        }

        /// <summary>
        /// Shared state between Move, AimAt, ReleaseAim and the per-frame hooks: a null override
        /// leaves the player's real input alone, and sprintOverride is only applied while a move
        /// override is set.
        /// </summary>
        static bool aimHooked;
        static Vector3? aimOverride;
        static Vector3? moveOverride;
        static bool sprintOverride;

        // Re-applies the aim/move overrides after every Update and FixedUpdate of the player controller.
        static void HookAim()
        {
            if (aimHooked) return;
            aimHooked = true;
            // The override runs after orig, so it replaces whatever input the controller wrote
            // that frame; hooking both Update and FixedUpdate keeps the physics step from seeing
            // the real input in between.
            On.RoR2.PlayerCharacterMasterController.Update += (orig, self) => { orig(self); ApplyAim(self); };
            On.RoR2.PlayerCharacterMasterController.FixedUpdate += (orig, self) => { orig(self); ApplyAim(self); };
        }

        static void ApplyAim(PlayerCharacterMasterController pcmc)
        {
            if (!pcmc || !pcmc.master) return;
            CharacterBody body = pcmc.master.GetBody();
            if (!body || !body.inputBank) return;
            if (aimOverride != null) body.inputBank.aimDirection = aimOverride.Value;
            if (moveOverride != null)
            {
                body.inputBank.moveVector = moveOverride.Value;
                // Sprint is tied to the move override, so an aim-only override from AimAt never
                // changes sprinting.
                body.isSprinting = sprintOverride;
            }
        }

        // arg = "x,z[,sprint]" or "stop"; "stop" releases both the move and the aim override.
        public static string Move(string arg)
        {
            CharacterBody body = LocalBody();
            if (!body || !body.inputBank) return "no body";
            HookAim();
            // A null argument is treated as "stop".
            string[] arr = (arg ?? "stop").Split(',');
            if (arr[0].Trim() == "stop")
            {
                moveOverride = null;
                aimOverride = null;
                sprintOverride = false;
                // Clearing the fields alone would leave the last forced values in the input bank,
                // so the move vector and sprint are reset once here.
                body.inputBank.moveVector = Vector3.zero;
                body.isSprinting = false;
                return "move released";
            }
            // Only x and z are read and the result is normalized: "1,1,sprint" becomes (0.71, 0,
            // 0.71) with sprinting on.
            Vector3 dir = new Vector3(F(arr[0]), 0f, F(arr[1])).normalized;
            moveOverride = dir;
            // Aim is pointed along the movement too, so the body looks where it walks until
            // Move("stop") or ReleaseAim clears the aim override.
            aimOverride = dir;
            sprintOverride = arr.Length > 2 && arr[2].Trim() == "sprint";
            if (body.characterDirection)
                body.characterDirection.forward = dir;
            return "move " + dir.ToString("F2") + (sprintOverride ? " sprinting" : "");
        }

        // aim,<dx,dy,dz>  |  aim,enemy[,<liftdeg>]
        public static string AimAt(string arg)
        {
            CharacterMaster master = LocalMaster();
            CharacterBody body = master ? master.GetBody() : null;
            if (!body || !body.inputBank) return "no body";
            HookAim();
            string[] arr = (arg ?? "enemy").Split(',');
            Vector3 dir;
            if (arr[0].Trim() == "enemy")
            {
                HurtBox e = RasputinTargeting.NearbyEnemies(body, body.corePosition, 120f, 1).FirstOrDefault();
                if (!e) return "no enemy";
                // The direction starts from the input bank's aim origin, not the body centre, so
                // it lines up with where shots leave.
                dir = (e.transform.position - body.inputBank.aimOrigin).normalized;
                if (arr.Length > 1)
                {
                    // side is horizontal and perpendicular to the aim; rotating by the negated
                    // angle about it tilts the aim upward, so "enemy,10" aims about 10 degrees
                    // above the target.
                    Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
                    dir = Quaternion.AngleAxis(-F(arr[1]), side) * dir;
                }
            }
            else dir = new Vector3(F(arr[0]), F(arr[1]), F(arr[2])).normalized;

            aimOverride = dir;
            // Written directly as well as stored, so the new aim applies before the next hooked
            // frame.
            body.inputBank.aimDirection = dir;
            if (body.characterDirection)
            {
                Vector3 p = new Vector3(dir.x, 0f, dir.z);
                // The body turns only when the aim has a meaningful horizontal part (length above
                // 0.1); straight up or down aims leave the facing as it is.
                if (p.sqrMagnitude > 0.01f) body.characterDirection.forward = p.normalized;
            }
            return "aim " + dir.ToString("F2");
        }

        public static string TimeScale(string arg)
        {
            // A null argument means 1; values are clamped to 0.02 to 4, so "0" becomes 0.02 and
            // "10" becomes 4. A scale of zero is therefore never set.
            Time.timeScale = Mathf.Clamp(F(arg ?? "1"), 0.02f, 4f);
            return "timeScale " + Time.timeScale.ToString("F2", Inv);
        }

        // Teleports to a random ground node with nothing overhead and an open ring around it.
        public static string TeleportOpen()
        {
            CharacterBody body = LocalBody();
            NodeGraph ground = SceneInfo.instance ? SceneInfo.instance.groundNodes : null;
            if (!body || !ground) return "no body or ground nodes";
            // Candidate nodes are the active ground nodes usable by a human-sized hull, visited in
            // shuffled order so repeated calls land in different places.
            List<NodeGraph.NodeIndex> nodes = ground.GetActiveNodesForHullMaskWithFlagConditions(HullMask.Human, 0, 0);
            int mask = LayerIndex.world.mask;
            foreach (NodeGraph.NodeIndex node in nodes.OrderBy(_ => UnityEngine.Random.value))
            {
                Vector3 pos;
                if (!ground.GetNodePosition(node, out pos)) continue;
                // Probes start 1.5 units above the node. The node is rejected if world geometry
                // lies within 12 units straight up, or within 9 units along any of 12 horizontal
                // rays spaced 30 degrees apart around a full circle.
                Vector3 eye = pos + Vector3.up * 1.5f;
                if (Physics.Raycast(eye, Vector3.up, 12f, mask)) continue;
                bool open = true;
                for (int i = 0; i < 12 && open; i++)
                {
                    Vector3 dir = Quaternion.Euler(0f, i * 30f, 0f) * Vector3.forward;
                    if (Physics.Raycast(eye, dir, 9f, mask)) open = false;
                }
                if (!open) continue;
                TeleportHelper.TeleportBody(body, pos);
                return "teleported to " + pos.ToString("F1");
            }
            // Reached only when every node fails the checks or has no position.
            return "no open node found";
        }

        // Clears the aim override left behind by AimAt/Move.
        public static string ReleaseAim()
        {
            // Only the aim override is cleared; a move override set by Move stays active and keeps
            // driving movement.
            aimOverride = null;
            return "aim released";
        }

        //=== flip dash ===
        // The pure dash math: "dx,dy,dz,mx,mz[,grounded]" -> the applied direction, without moving anyone.
        public static string DashMath(string arg)
        {
            // Fields 0 to 2 are the input direction and 3 to 4 the move x and z. Forward is fixed
            // to world +Z, and grounded is true only when a sixth field is "1".
            string[] a = arg.Split(',');
            Vector3 dir = FlipDash.DashDirection(new Vector3(F(a[0]), F(a[1]), F(a[2])),
                                                 new Vector3(F(a[3]), 0f, F(a[4])), Vector3.forward, a.Length > 5 && a[5].Trim() == "1");
            return "dash dir " + dir.ToString("F2");
        }

        //=== Russian Roulette ===
        public static string ForceRoulette(string arg)
        {
            switch ((arg ?? "").Trim().ToLowerInvariant())
            {
                // "bang" maps to 1, "golden" to 2, and anything else, including null, to 0; the
                // reply echoes the argument as typed.
                case "bang": RussianRoulette.debugForceOutcome = 1; break;
                case "golden": RussianRoulette.debugForceOutcome = 2; break;
                default: RussianRoulette.debugForceOutcome = 0; break;
            }
            return "next pull = " + arg;
        }

        //=== dash ===
        // Direct utility press. arg "x,y,z" overrides the dash direction.
        public static string DashToward(string arg)
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            string[] arr = arg.Split(',');
            // The override is set before the skill runs so the dash picks it up when it starts.
            FlipDash.debugDirectionOverride = new Vector3(F(arr[0]), F(arr[1]), F(arr[2]));
            GenericSkill utility = body.skillLocator.utility;
            bool began = utility && utility.ExecuteIfReady();
            // If the dash did not start, the override is cleared so a later dash does not inherit
            // it.
            if (!began) FlipDash.debugDirectionOverride = null;
            return "dash executed=" + began + " from " + body.footPosition.ToString("F1");
        }

        // "1" turns god mode on, anything else turns it off.
        public static string GodMode(string arg)
        {
            CharacterBody b = LocalBody();
            if (!b || !b.healthComponent) return "no body";
            // Only "1" after trimming enables god mode; null or any other text disables it.
            b.healthComponent.godMode = arg != null && arg.Trim() == "1";
            return "godMode=" + b.healthComponent.godMode + " (EndDev re-enables it before each script line)";
        }

        //=== inspection ===
        public static string Position()
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            Vector3 vel = body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
            return "foot=" + body.footPosition.ToString("F1") + " vel=" + vel.ToString("F1")
                + " grounded=" + (body.characterMotor && body.characterMotor.isGrounded);
        }

        public static string Enemies()
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (CharacterBody b in CharacterBody.readOnlyInstancesList)
            {
                if (b && b.teamComponent && b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent && b.healthComponent.alive)
                {
                    count++;
                    // The "Body" state machine is looked up by name, so its current state type
                    // shows what each enemy is doing; a missing machine prints "?".
                    EntityStateMachine body = EntityStateMachine.FindByCustomName(b.gameObject, "Body");
                    sb.Append(b.name.Replace("(Clone)", "")).Append(" hp=")
                      .Append((100f * b.healthComponent.combinedHealthFraction).ToString("F0", Inv)).Append('%')
                      .Append(" embedded=").Append(b.GetBuffCount(RasputinBuffs.embedded))
                      .Append(" flashed=").Append(b.HasBuff(RasputinBuffs.flashed))
                      .Append(" slowed=").Append(b.HasBuff(RoR2Content.Buffs.Slow50))
                      .Append(" state=").Append(body && body.state != null ? body.state.GetType().Name : "?")
                      .Append(" dist=").Append(LocalBody() ? Vector3.Distance(LocalBody().corePosition, b.corePosition).ToString("F0", Inv) : "?")
                      .Append(" | ");
                }
            }
            return count + " enemies: " + sb;
        }

        // arg = comma-separated item names, one of each is given.
        public static string GiveItems(string arg)
        {
            CharacterMaster master = LocalMaster();
            if (!master) return "no master";
            StringBuilder sb = new StringBuilder();
            // Each name gets one stack and is looked up through the item catalog; unknown names
            // are listed with a "?" prefix, so "A,B" with B unknown returns "gave A ?B".
            foreach (string n in arg.Split(','))
            {
                ItemIndex idx = ItemCatalog.FindItemIndex(n.Trim());
                if (idx == ItemIndex.None) { sb.Append(" ?").Append(n); continue; }
                master.inventory.GiveItem(idx);
                sb.Append(' ').Append(n);
            }
            return "gave" + sb;
        }

        // Renders the body model with a dedicated camera that only sees the model's layers
        // to <BepInEx>/devout/<name>.png.
        // arg: <name>,<yaw>,<dist>,<height>,<fov>
        public static string Render(string arg)
        {
            CharacterBody body = LocalBody();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            if (!model) return "no model";
            string[] a = arg.Split(',');
            // Field 0 is the file name, field 1 the yaw in degrees about the model's forward,
            // field 2 the camera distance, field 3 the look-at height above the model origin, and
            // field 4 an optional field of view defaulting to 35.
            float yaw = F(a[1]), dist = F(a[2]), h = F(a[3]), fov = a.Length > 4 ? F(a[4]) : 35f;

            int mask = 0;
            // The culling mask is the union of the layers the model's renderers sit on; a renderer
            // on layer 8, for example, sets bit 256.
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
                mask |= 1 << r.gameObject.layer;

            GameObject camGo = new GameObject("RasputinDevCam");
            RenderTexture rt = null;
            Texture2D tex = null;
            try
            {
                Camera cam = camGo.AddComponent<Camera>();
                Vector3 dir = Quaternion.Euler(0f, yaw, 0f) * model.forward;
                Vector3 lookAt = model.position + Vector3.up * h;
                cam.transform.position = lookAt + dir * dist;
                cam.transform.LookAt(lookAt);
                cam.fieldOfView = fov;
                // With that mask and a solid background, the camera draws only the model's layers
                // over a flat colour.
                cam.cullingMask = mask;
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = new Color(0.22f, 0.23f, 0.25f);
                cam.renderingPath = RenderingPath.DeferredShading;

                int width = 900, height = 1100;
                rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                cam.targetTexture = rt;
                cam.Render();
                // ReadPixels copies from whichever render target is active, so the texture is made
                // active for the copy and reset right after.
                RenderTexture.active = rt;
                tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                RenderTexture.active = null;

                string outDir = Path.Combine(Paths.BepInExRootPath, "devout");
                // The output folder is created under the BepInEx root if missing; an existing file
                // with the same name is overwritten.
                Directory.CreateDirectory(outDir);
                File.WriteAllBytes(Path.Combine(outDir, a[0] + ".png"), tex.EncodeToPNG());

                cam.targetTexture = null;
            }
            finally
            {
                // Camera, render texture and readback texture are destroyed in finally, so they
                // are released even if rendering or the file write throws.
                Object.Destroy(camGo);
                if (rt) Object.Destroy(rt);
                if (tex) Object.Destroy(tex);
            }
            return "rendered " + a[0] + " (mask " + mask + ")";
        }

        // The current animator state per layer, by known name where one matches, plus which
        // hand props are shown.
        static readonly string[] KnownStates = new string[]
        {
            "BufferEmpty", "Idle", "Run", "Sprint", "Jump", "AscendDescend",
            "Slash1", "Slash2", "Slash3", "SlashHook", "ThrowShuriken", "ThrowKunai",
            "ThrowGrenade", "ThrowUnderhand", "ThrowMolotov", "PlantC4",
            "CaseOpen", "Roulette", "RouletteBang", "RouletteGolden", "RouletteGoldenRun",
            "Dash", "Roll", "FlipUp", "Execution", "Flinch",
        };

        public static string Anim()
        {
            CharacterBody body = LocalBody();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            Animator an = model ? model.GetComponent<Animator>() : null;
            if (!an) return "no animator";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < an.layerCount; i++)
            {
                AnimatorStateInfo st = an.GetCurrentAnimatorStateInfo(i);
                // Each layer's state is named by the first KnownStates entry it matches; a state
                // outside that list prints its short name hash instead.
                string name = KnownStates.FirstOrDefault(n => st.IsName(n)) ?? st.shortNameHash.ToString();
                sb.Append(an.GetLayerName(i)).Append('=').Append(name)
                  .Append('@').Append(st.normalizedTime.ToString("F2", Inv)).Append(' ');
            }
            sb.Append("| props:");
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
            {
                // Props count as shown when their local X scale is above 0.5. Only the listed
                // right- and left-hand prop transforms are reported, including inactive ones.
                if (!t.name.EndsWith("_r") && !t.name.EndsWith("_l")) continue;
                if (!new[] {"gun_r", "knife_r", "flash_r", "smoke_r", "molotov_r", "c4_r", "pin_l", "lighter_l"}.Contains(t.name)) continue;
                sb.Append(' ').Append(t.name).Append('=').Append(t.localScale.x > 0.5f ? "on" : "off");
            }
            return sb.ToString();
        }

        // Avatar, root motion, culling, and the clips playing on each layer with their weights.
        public static string AnimClip()
        {
            CharacterBody body = LocalBody();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            Animator an = model ? model.GetComponent<Animator>() : null;
            if (!an) return "no animator";
            StringBuilder sb = new StringBuilder();
            sb.Append("avatar=").Append(an.avatar ? an.avatar.name : "NULL");
            sb.Append(" applyRootMotion=").Append(an.applyRootMotion);
            sb.Append(" culling=").Append(an.cullingMode);
            for (int i = 0; i < an.layerCount; i++)
            {
                AnimatorClipInfo[] clips = an.GetCurrentAnimatorClipInfo(i);
                sb.Append(" | L").Append(i).Append('=').Append(an.GetLayerName(i))
                  .Append(" w=").Append(an.GetLayerWeight(i).ToString("F2", Inv)).Append(" clips:");
                // A layer that is not playing any clip prints NONE; otherwise every clip is listed
                // with its length and blend weight.
                if (clips == null || clips.Length == 0) sb.Append(" NONE");
                else foreach (AnimatorClipInfo c in clips)
                    sb.Append(' ').Append(c.clip ? c.clip.name : "null")
                      .Append('(').Append(c.clip ? c.clip.length.ToString("F2", Inv) : "0")
                      .Append("s,w=").Append(c.weight.ToString("F2", Inv)).Append(')');
            }
            // The pelvis is looked up under a "Rasputin" child first and then directly under the
            // model; its rotation is only printed when found.
            Transform pelvis = model ? model.transform.Find("Rasputin/pelvis") ?? model.transform.Find("pelvis") : null;
            if (pelvis) sb.Append(" | pelvis localRot=").Append(pelvis.localRotation.eulerAngles.ToString("F1"));
            return sb.ToString();
        }

        // The last N chat lines as plain text with rich-text tags stripped.
        public static string ChatTail(string arg)
        {
            // A non-numeric argument shows the last 3 lines.
            int n; if (!int.TryParse(arg, out n)) n = 3;
            System.Collections.ObjectModel.ReadOnlyCollection<string> log = Chat.readOnlyLog;
            // Skip keeps the last n lines: with 10 lines and n=3 it skips 7, and when n exceeds
            // the count it skips none.
            IEnumerable<string> tail = log.Skip(Math.Max(0, log.Count - n))
                .Select(l => Regex.Replace(l, "<[^>]+>", ""));
            return "chat: " + string.Join(" || ", tail);
        }

        // Angle between the revolver bore and the live aim direction, plus the animator state.
        public static string AimCheck()
        {
            CharacterBody body = LocalBody();
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator cl = model ? model.GetComponent<ChildLocator>() : null;
            Transform gun = cl ? cl.FindChild("Revolver") : null;
            Transform bore = cl ? cl.FindChild("RevolverMuzzle") : null;
            if (!gun || !bore || !body.inputBank) return "no revolver";
            // The bore direction runs from the gun's origin to its muzzle, split into a horizontal
            // heading and a pitch.
            Vector3 boreForward = bore.position - gun.position;
            Vector3 horiz = new Vector3(boreForward.x, 0f, boreForward.z).normalized;
            // The clamp keeps Asin defined if float error pushes y past ±1; a fixed 21.3 degree
            // offset is then subtracted from the measured pitch.
            float pitchDeg = Mathf.Asin(Mathf.Clamp(boreForward.normalized.y, -1f, 1f)) * Mathf.Rad2Deg - 21.3f;
            // The barrel vector is rebuilt from the heading and the adjusted pitch, so the total
            // angle, yaw error and both pitches all use the same corrected bore.
            Vector3 barrel = horiz * Mathf.Cos(pitchDeg * Mathf.Deg2Rad) + Vector3.up * Mathf.Sin(pitchDeg * Mathf.Deg2Rad);
            Vector3 aim = body.inputBank.aimDirection;
            float yawErr = Vector3.SignedAngle(new Vector3(aim.x, 0f, aim.z), horiz, Vector3.up);
            float aimPitch = Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * Mathf.Rad2Deg;
            return "bore vs aim: " + Vector3.Angle(barrel, aim).ToString("F1", Inv) + " deg"
                + " (yaw " + yawErr.ToString("F1", Inv) + ", bore pitch " + pitchDeg.ToString("F1", Inv)
                + " vs aim " + aimPitch.ToString("F1", Inv) + ") | " + Anim();
        }

        public static string SmokeProbe()
        {
            CharacterBody body = LocalBody();
            // Scans the whole scene for smoke zones; with no local body, the distances and the
            // cloak state are omitted.
            RasputinSmokeZone[] zones = Object.FindObjectsOfType<RasputinSmokeZone>();
            StringBuilder sb = new StringBuilder();
            sb.Append(zones.Length).Append(" zone(s)");
            foreach (RasputinSmokeZone z in zones)
                sb.Append(" | at ").Append(z.transform.position.ToString("F1"))
                  .Append(body ? " dist=" + Vector3.Distance(z.transform.position, body.corePosition).ToString("F1") : "");
            if (body) sb.Append(" | body ").Append(body.corePosition.ToString("F1"))
                        .Append(" cloak=").Append(body.HasBuff(RoR2Content.Buffs.Cloak))
                        .Append(" cloakSpeed=").Append(body.HasBuff(RoR2Content.Buffs.CloakSpeed));
            return sb.ToString();
        }

        // One-stop state dump: material shader + render height on the body renderers, animator
        // layers, buffs, and the case presentation HUDs.
        public static string Report()
        {
            CharacterBody body = LocalBody();
            if (!body) return "no body";
            StringBuilder sb = new StringBuilder();
            // Reads healthComponent without a check, so a body without one will throw here.
            sb.Append("body=").Append(body.name).Append(" hp=").Append(body.healthComponent.combinedHealth.ToString("F0", Inv)).Append('/').Append(body.maxHealth);
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : null;
            if (model)
            {
                foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
                    sb.Append(" | ").Append(r.name).Append(" mat=").Append(r.sharedMaterial ? r.sharedMaterial.name + "/" + r.sharedMaterial.shader.name : "null")
                      .Append(" h=").Append(r.bounds.size.y.ToString("F2"));
                Animator an = model.GetComponent<Animator>();
                if (an) sb.Append(" | animator layers=").Append(an.layerCount);
            }
            sb.Append(" | buffs:");
            // Checks a fixed list of buffs plus every case variant's buff; null entries are
            // skipped, and only buffs the body has are printed with their stack count.
            foreach (BuffDef d in new[] {RasputinBuffs.caseSpinning, RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary,
                RasputinBuffs.adrenaline, RasputinBuffs.unkillable, RasputinBuffs.armorBuff, RoR2Content.Buffs.Cloak, RoR2Content.Buffs.CloakSpeed, RasputinBuffs.rouletteResult}
                .Concat(RasputinCaseVariants.All.Select(v => v.buff)))
                if (d && body.HasBuff(d)) sb.Append(' ').Append(d.name).Append('x').Append(body.GetBuffCount(d));
            // The HUD flags only show whether any such HUD object exists in the scene, not which
            // body it belongs to.
            sb.Append(" | hud=").Append(Object.FindObjectOfType<CaseRouletteHUD>() != null);
            sb.Append(" revolverHud=").Append(Object.FindObjectOfType<RevolverRouletteHUD>() != null);
            sb.Append(" | enemies=").Append(CharacterBody.readOnlyInstancesList.Count(b => b.teamComponent && b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent.alive));
            return sb.ToString();
        }
    }
}

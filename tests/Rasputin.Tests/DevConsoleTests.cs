/*
 * Drives the mod's dev console through Session's Type helper, which runs each line it is given in
 * order and returns the printed text. Each test then checks that text against the live game: the
 * player body, spawned enemies, time scale, skills and written files. Each test is one sequence on
 * the host that Session starts, so every check depends on the state the earlier commands left. The
 * "tick" lines let game time pass before the next read.
 */
using System.IO;
using System.Linq;
using BepInEx;
using EvriNia.Survivors.Rasputin;
using RoR2;
using UnityEngine;
using Xunit;

namespace Rasputin.Tests
{
    // Jobs 22-26: the dev console, typed as `rasputin <Name> [arg]` into the started host.
    public class DevConsoleTests : Session
    {
        [Fact]
        public void SceneCommandsSpawnKillTeleportAndRespawn()
        {
            Assert.Contains("spawned 3 LemurianMaster", Type("rasputin SpawnEnemies 3"));
            Assert.Contains("spawned 2 LemurianMaster", Type("rasputin SpawnEnemy LemurianMaster,2,20"));
            // SpawnEnemies 3 puts three enemies at 14 units and SpawnEnemy LemurianMaster,2,20
            // puts two at 20, so the rounded foot-to-foot distances read 14, 14, 14, 20, 20; the
            // expected order assumes Enemies() lists them in spawn order.
            Assert.Equal(new[] { 14, 14, 14, 20, 20 }, Enemies().Select(e => Mathf.RoundToInt(Vector3.Distance(e.footPosition, Player.footPosition))));
            // Distance alone would allow spawns on any side; this pins all five past z = 10.
            Assert.All(Enemies(), e => Assert.True(e.footPosition.z > 10f));
            Assert.Contains("killed 5", Type("rasputin KillEnemies"));
            Assert.Empty(Enemies());

            string teleported = Type("rasputin TeleportOpen");
            // The message prints the new foot position to one decimal (F1), so it is compared with
            // the position read after the command ran.
            Assert.Contains("teleported to " + Player.footPosition.ToString("F1"), teleported);
            Assert.Contains("timeScale 0.50", Type("rasputin TimeScale 0.5"));
            Assert.Equal(0.5f, Time.timeScale);
            Type("rasputin TimeScale 1");
            Assert.Contains("godMode=True", Type("rasputin GodMode 1"));
            Assert.True(Player.healthComponent.godMode);

            // Kept to prove that the respawn built a new CharacterBody rather than changing the
            // old one.
            CharacterBody before = Player;
            Assert.Contains("respawned as RasputinBody(Clone) skin 1", Type("rasputin BecomeRasputin 1"));
            Assert.NotSame(before, Player);
            Assert.Contains("mat=matRasputin_Void/", Type("rasputin Report"));
        }

        [Fact]
        public void CaseCommandsPinForceAndClearTheCase()
        {
            // "2,1" picks tier 2 and variant 1, reported as Legendary Gold Rush; its extra jump
            // shows as jumps=2 against the base of 1 in the Stats check further down.
            string gold = Type("rasputin SetCaseTier 2,1");
            Assert.Contains("case Legendary Gold Rush", gold);
            Assert.Contains("jumps=2", gold);
            Assert.Contains("variant=Ruby Rush tier=1", Type("rasputin SetCaseTier Ruby Rush"));
            // With the server flag off the command sees a client, where DevClearCase must answer
            // "host only" instead of acting.
            UnityEngine.Networking.NetworkServer.active = false;
            // The finally restores host mode even when an assertion fails, since every later
            // command here needs it.
            try
            {
                string cleared = null;
                // Runs on a background thread with a 5 s join so that a hang fails the test
                // instead of blocking it; IsBackground keeps a stuck thread from holding the
                // process open.
                var onClient = new System.Threading.Thread(() => cleared = Type("rasputin DevClearCase")) { IsBackground = true };
                onClient.Start();
                Assert.True(onClient.Join(5000), "DevClearCase hung on a client");
                Assert.Contains("host only", cleared);
            }
            finally { UnityEngine.Networking.NetworkServer.active = true; }
            // As host it removes both buffs the pinned case gave: the tier buff and the variant's
            // own buff.
            Assert.Contains("removed 2 case buffs", Type("rasputin DevClearCase"));
            Assert.Contains("variant=none tier=-1", Type("rasputin Stats"));
            Assert.Contains("case forced", Type("rasputin ForceCase"));
            Assert.Contains("unboxed a", Type("tick 5", "rasputin ChatTail 1"));
        }

        [Fact]
        public void SkillCommandsUseSetAndLoadSkills()
        {
            Type("rasputin SpawnEnemies 3", "rasputin AimAt enemy", "tick 1.5");
            Assert.Contains("secondary (RasputinShurikenFan) ready=True executed=True", Type("rasputin UseSkill secondary"));
            // The secondary holds two charges (sec=2x5.00s in the Stats check below), so one use
            // leaves 1 and ResetCooldowns refills it to 2.
            Assert.Equal(1, Player.skillLocator.secondary.stock);
            Assert.Contains("skills reset", Type("rasputin ResetCooldowns"));
            Assert.Equal(2, Player.skillLocator.secondary.stock);
            Assert.Contains("primary -> RasputinKunai", Type("rasputin SetSkill primary,1"));
            Assert.Equal("RasputinKunai", Player.skillLocator.primary.skillDef.skillName);

            CharacterBody before = Player;
            // SelectLoadout takes a slot and a skill name and respawns, so the body differs and
            // the new one carries RasputinC4.
            Assert.Contains("loadout special=RasputinC4, respawned", Type("rasputin SelectLoadout special,RasputinC4"));
            Assert.NotSame(before, Player);
            Assert.Equal("RasputinC4", Player.skillLocator.special.skillDef.skillName);

            Type("tick 1.5");
            // With dash knives off, an upward dash (0,1,0) lifts the feet above 1 within 0.3 s and
            // leaves no projectile named after the dash-knife prefab; the later "on" restores them
            // for the rest of the test.
            Assert.Contains("dash knives off", Type("rasputin DashKnives off"));
            Assert.Contains("dash executed=True", Type("rasputin DashToward 0,1,0", "tick 0.3"));
            Assert.True(Player.footPosition.y > 1f);
            Assert.DoesNotContain(Object.FindObjectsOfType<RoR2.Projectile.ProjectileController>(), p => p.name.StartsWith(RasputinAssets.dashKnifeProjectilePrefab.name));
            Type("rasputin DashKnives on");
            // UseSkillNoGod switches god mode off around the skill use, so the god mode set just
            // before reads false afterwards.
            Assert.Contains("executed=True (god mode off)", Type("rasputin GodMode 1", "rasputin UseSkillNoGod secondary"));
            Assert.False(Player.healthComponent.godMode);
            Assert.Contains("dash dir (0.99, 0.17, 0.00)", Type("rasputin DashMath 0,0.5,1,1,0"));

            Type("tick 3", "rasputin SetSkill special,1", "rasputin ForceRoulette bang");
            Assert.Contains("BANG!", Type("rasputin UseSkill special", "tick 1"));
        }

        [Fact]
        public void AimAndMoveOverridesHoldEachStepUntilReleased()
        {
            Type("rasputin SpawnEnemy LemurianMaster,1,20", "tick 1.5");
            CharacterBody enemy = Enemies().Single();
            Assert.Contains("facing LemurianBody", Type("rasputin FaceEnemies"));
            Type("rasputin AimAt enemy", "tick 0.5");
            Assert.True(Vector3.Angle(Player.inputBank.aimDirection, enemy.corePosition - Player.inputBank.aimOrigin) < 5f);

            Assert.Contains("move (1.00, 0.00, 0.00) sprinting", Type("rasputin Move 1,0,sprint"));
            Type("tick 1");
            Assert.True(Player.characterMotor.velocity.x > 0f);
            // While the move override runs, the aim reads exactly +x, the move direction, not
            // toward the enemy that AimAt was set on.
            Assert.Equal(Vector3.right, Player.inputBank.aimDirection);
            Type("rasputin ReleaseAim", "rasputin Move stop", "tick 1");
            Assert.Equal(0f, Player.characterMotor.velocity.magnitude, 2);
        }

        [Fact]
        public void InspectionCommandsReportTheWorld()
        {
            Type("rasputin SpawnEnemies 2", "tick 1.5");
            Assert.Contains("run=yes gameOver=False living=1 participating=1 | PlayerMaster body=RasputinBody(Clone)", Type("rasputin GameState"));
            Assert.Contains("dmg=12.0 as=0.90 ms=6.30 crit=1 bleed=0 armor=0 hp=105 regen=1.20 jumps=1 sec=2x5.00s", Type("rasputin Stats"));
            Assert.Contains("primary=RasputinKarambit stock=1/1 ready=True", Type("rasputin Skills"));
            Assert.Contains("foot=(0.0, 0.0, 0.0) vel=(0.0, 0.0, 0.0) grounded=True", Type("rasputin Position"));
            Assert.Contains("2 enemies: LemurianBody hp=100% embedded=0 flashed=False slowed=False state=GenericCharacterMain dist=14", Type("rasputin Enemies"));
            string report = Type("rasputin Report");
            Assert.Contains("RasputinMesh mat=matRasputin/Hopoo Games/Deferred/Standard", report);
            Assert.Contains("enemies=2", report);
            // Seven more seconds open the case; the tier is random, so the pattern accepts any of
            // the three.
            Assert.Matches(@"buffs: RasputinCase(Common|Rare|Legendary)x1", Type("tick 7", "rasputin Report"));
            Assert.Matches(@"chat: Player unboxed a \w+ case", Type("rasputin ChatTail 1"));
            Assert.Contains("0 zone(s) | body", Type("rasputin SmokeProbe"));
            Assert.Contains("Base Layer=", Type("rasputin Anim"));
            Assert.Contains("| L0=Base Layer", Type("rasputin AnimClip"));
            Assert.Contains("bore vs aim:", Type("rasputin AimCheck"));
            // An unknown item name is echoed with a leading ? and skipped; the single Clover
            // raises the master's luck to 1.
            Assert.Contains("gave Clover ?Nope", Type("rasputin GiveItems Clover,Nope"));
            Assert.Equal(1f, LocalUserManager.GetFirstLocalUser().cachedMaster.luck);

            string png = Path.Combine(Paths.BepInExRootPath, "devout", "front.png");
            // Deleting first makes the existence check prove that this Render call wrote the file.
            if (File.Exists(png)) File.Delete(png);
            Assert.Contains("rendered front", Type("rasputin Render front,0,3,1"));
            Assert.True(File.Exists(png));

            Assert.Contains("Stage 2", Type("stage"));
            Assert.Equal(1, Run.instance.stageClearCount);
            Assert.True(Player);
            // The watcher armed here adds the BeginGameOver trace to the output of the later
            // gameover command.
            Assert.Contains("watching BeginGameOver + player master disable/destroy", Type("rasputin WatchGameOver"));
            string over = Type("gameover loss");
            Assert.Contains("BeginGameOver(StandardLoss)", over);
            Assert.Contains("Game over: StandardLoss (loss)", over);
        }

        [Fact]
        public void ErrorPathsPrintTheirMessage()
        {
            Assert.Contains("no slot bogus", Type("rasputin UseSkill bogus"));
            Assert.Contains("no slot bogus", Type("rasputin SetSkill bogus,1"));
            Assert.Contains("no variant 9", Type("rasputin SetSkill primary,9"));
            Assert.Contains("bad slot/variant", Type("rasputin SelectLoadout special,Nope"));
            Assert.Contains("no variant Nope", Type("rasputin SetCaseTier Nope"));
            Assert.Contains("no master prefab Nope", Type("rasputin SpawnEnemy Nope,1,20"));
            Assert.Contains("unknown rasputin command: Bogus", Type("rasputin Bogus"));

            Type("rasputin UseSkill utility");
            // The utility was just used, so a second dash is refused with executed=False; after 1
            // s and ResetCooldowns the next one runs.
            Assert.Contains("dash executed=False", Type("rasputin DashToward 0,1,0"));
            Type("tick 1", "rasputin ResetCooldowns");
            Assert.Contains("executed=True", Type("rasputin UseSkill utility", "tick 0.3"));
            Assert.True(Player.footPosition.y < 0.5f && Player.footPosition.z > 15f);

            // Once the body is dead and 0.1 s has passed, every command that needs a body answers
            // "no body".
            Player.healthComponent.Suicide();
            Type("tick 0.1");
            foreach (string command in new[] { "UseSkill secondary", "SpawnEnemies 3", "SetCaseTier 1", "Stats", "Move 1,0", "GodMode 1", "Report" })
                Assert.Contains("no body", Type("rasputin " + command));
        }
    }
}

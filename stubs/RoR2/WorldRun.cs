// Stand-in for the game (RoR2): masters, loadouts, the run and its stages, the local user, achievements. Not the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using RoR2.Navigation;
using UnityEngine;
namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public class ItemDef : ScriptableObject { public Sprite pickupIconSprite; }
    // The game's items the dev console can give by name; each 57 Leaf Clover (Clover) is a point of its master's luck.
    public static class ItemCatalog { public static ItemIndex FindItemIndex(string name) => (ItemIndex)Array.IndexOf(new[] { "Clover" }, name); }
    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public void GiveItem(ItemIndex i, int count = 1)
        {
            items[i] = (items.TryGetValue(i, out var n) ? n : 0) + count;
            // Luck rises here by count at once and is never lowered, whereas in the game the
            // master works out luck from its item counts whenever the inventory changes.
            if (i == 0) GetComponent<CharacterMaster>().luck += count;
        }
    }

    public class Loadout
    {
        public BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();
        public void Copy(Loadout target) => target.bodyLoadoutManager = bodyLoadoutManager.Clone();
        public class BodyLoadoutManager
        {
            internal Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
            internal Dictionary<(BodyIndex, int), uint> skills = new Dictionary<(BodyIndex, int), uint>();
            internal BodyLoadoutManager Clone() => new BodyLoadoutManager { skins = new Dictionary<BodyIndex, uint>(skins), skills = new Dictionary<(BodyIndex, int), uint>(skills) };
            public void SetSkinIndex(BodyIndex b, uint i) => skins[b] = i;
            public uint GetSkinIndex(BodyIndex b) => skins.TryGetValue(b, out var i) ? i : 0u;
            public void SetSkillVariant(BodyIndex b, int slot, uint variant) => skills[(b, slot)] = variant;
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        internal static readonly List<CharacterMaster> all = new List<CharacterMaster>();
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public float luck;
        public Loadout loadout = new Loadout();
        CharacterBody body;
        public Inventory inventory { get { var i = GetComponent<Inventory>(); return i ? i : gameObject.AddComponent<Inventory>(); } }
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => body ? body : null;
        public bool IsDeadAndOutOfLivesServer() => !(body && body.healthComponent && body.healthComponent.alive);
        public void SetLoadoutServer(Loadout l) => l.Copy(loadout);
        void Awake() => all.Add(this);
        void OnDestroy() => On.RoR2.CharacterMaster.Run_OnDestroy(this, s => { all.Remove(s); if (s.body) Destroy(s.body.gameObject); });

        static T Need<T>(GameObject g) where T : Component { var c = g.GetComponent<T>(); return c ? c : g.AddComponent<T>(); }
        public CharacterBody Respawn(Vector3 footPosition, Quaternion rotation, bool wasRevivedMidStage = false)
        {
            if (body) { body.gameObject.SetActive(false); Destroy(body.gameObject); }
            body = null;
            if (!bodyPrefab) return null;
            var go = Instantiate(bodyPrefab, footPosition, rotation);
            body = go.GetComponent<CharacterBody>();
            if (!body) return null;
            body.master = this;
            Need<TeamComponent>(go).teamIndex = teamIndex;
            Need<HealthComponent>(go);
            // The loadout: each slot's chosen variant and the skin.
            var bi = BodyCatalog.FindBodyIndex(bodyPrefab);
            var slots = go.GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
                if (loadout.bodyLoadoutManager.skills.TryGetValue((bi, i), out var v) && slots[i].skillFamily && v < slots[i].skillFamily.variants.Length)
                    slots[i].SetBaseSkill(slots[i].skillFamily.variants[v].skillDef);
            var ml = body.modelLocator;
            var skins = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skins) skins.ApplySkin((int)loadout.bodyLoadoutManager.GetSkinIndex(bi));
            body.Init();
            LocalUserManager.BodySpawned(this, bi);
            return body;
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public TeamIndex? teamIndexOverride;
        /// <summary>
        /// Never read here, so no team member limit applies to any summon, whereas the game checks
        /// the limit unless this is set.
        /// </summary>
        public bool ignoreTeamMemberLimit;
        public CharacterMaster Perform()
        {
            if (!masterPrefab) return null;
            var m = UnityEngine.Object.Instantiate(masterPrefab, position, rotation).GetComponent<CharacterMaster>();
            if (!m) return null;
            if (teamIndexOverride.HasValue) m.teamIndex = teamIndexOverride.Value;
            m.Respawn(position, rotation);
            return m;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        /// <summary>
        /// Always true here, whereas in the game it depends on the controller having a network
        /// user.
        /// </summary>
        public bool isConnected => true;
        void OnEnable() => list.Add(this);
        void OnDisable() => On.RoR2.PlayerCharacterMasterController.Run_OnDisable(this, s => list.Remove(s));
        void Update() => On.RoR2.PlayerCharacterMasterController.Run_Update(this, s => { });
        void FixedUpdate() => On.RoR2.PlayerCharacterMasterController.Run_FixedUpdate(this, s => { });
    }

    public class NetworkUser : MonoBehaviour { public string userName = "Player"; }
    public class UserProfile
    {
        public readonly List<string> achievementsList = new List<string>();
        readonly List<UnlockableDef> unlocks = new List<UnlockableDef>();
        public bool HasUnlockable(string name) => unlocks.Any(u => u.cachedName == name);
        public void GrantUnlockable(UnlockableDef u) { if (u && !unlocks.Contains(u)) unlocks.Add(u); }
        public bool HasAchievement(string id) => achievementsList.Contains(id);
        public void AddAchievement(string id, bool isExternal) { if (!HasAchievement(id)) achievementsList.Add(id); }
    }
    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
        public CharacterMaster cachedMaster;
        public UserAchievementManager achievementManager;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }
    public static class LocalUserManager
    {
        static LocalUser first;
        public static LocalUser GetFirstLocalUser() => first;
        // A new run gets a fresh local user (profile, network user, achievements).
        internal static LocalUser NewUser()
        {
            first?.achievementManager?.Uninstall();
            if (first?.currentNetworkUser) UnityEngine.Object.DestroyImmediate(first.currentNetworkUser.gameObject);
            first = new LocalUser();
            first.currentNetworkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            first.achievementManager = new UserAchievementManager(first);
            return first;
        }
        internal static void BodySpawned(CharacterMaster m, BodyIndex b)
        {
            if (first != null && first.cachedMaster == m) first.achievementManager?.BodyChanged(b);
        }
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8, Count }
    public class DifficultyDef { public float scalingValue; }
    public static class DifficultyCatalog
    {
        // Drizzle 1, Rainstorm 2, Monsoon and the Eclipses 3.
        public static DifficultyDef GetDifficultyDef(DifficultyIndex i) => i < 0 || i >= DifficultyIndex.Count ? null : new DifficultyDef { scalingValue = Math.Min((int)i + 1, 3) };
    }
    public class GameEndingDef : ScriptableObject { public string cachedName; public bool isWin; }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run, GameEndingDef> onServerGameOver;
        public int stageClearCount;
        public DifficultyIndex selectedDifficulty;
        public bool isGameOverServer;
        public int livingPlayerCount => PlayerCharacterMasterController.instances.Count(p => p.master && !p.master.IsDeadAndOutOfLivesServer());
        public int participatingPlayerCount => PlayerCharacterMasterController.instances.Count;

        // Stand-in host call: a new run on stage 1 with the local player as the given survivor.
        public static Run Begin(DifficultyIndex difficulty, string survivorBodyName)
        {
            if (instance) instance.End();
            instance = new GameObject("Run").AddComponent<Run>();
            instance.selectedDifficulty = difficulty;
            var user = LocalUserManager.NewUser();
            var m = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            m.teamIndex = TeamIndex.Player;
            m.gameObject.AddComponent<PlayerCharacterMasterController>().networkUser = user.currentNetworkUser;
            m.bodyPrefab = BodyCatalog.FindBodyPrefab(survivorBodyName);
            user.cachedMaster = m;
            user.achievementManager.Install();
            instance.BeginStage();
            return instance;
        }
        void End()
        {
            foreach (var m in CharacterMaster.all.ToArray()) if (m) DestroyImmediate(m.gameObject);
            LoadScene();
            DestroyImmediate(gameObject);
        }
        // A stage is a new scene: every object in the world ends but the plugins, the run and the players' masters.
        static void LoadScene()
        {
            foreach (var g in GameObject.live.ToArray())
                if (g && !g.transform.parent && !g.GetComponent<BepInEx.BaseUnityPlugin>() && !g.GetComponent<Run>() && !g.GetComponent<PlayerCharacterMasterController>() && !g.GetComponent<GlobalEventManager>() && !g.GetComponent<NetworkUser>())
                    DestroyImmediate(g);
        }
        void BeginStage()
        {
            LoadScene();
            SceneInfo.Create();
            foreach (var p in PlayerCharacterMasterController.instances.ToArray())
                p.master.Respawn(Vector3.zero, Quaternion.identity);
        }
        public void AdvanceStage() { stageClearCount++; Debug.Log("Stage " + (stageClearCount + 1)); BeginStage(); }
        public void BeginGameOver(GameEndingDef gameEndingDef) => On.RoR2.Run.Run_BeginGameOver(this, gameEndingDef, (s, e) => s.GameOver(e));
        void GameOver(GameEndingDef e)
        {
            if (isGameOverServer || !e) return;
            isGameOverServer = true;
            Debug.Log("Game over: " + e.cachedName + (e.isWin ? " (win)" : " (loss)"));
            onServerGameOver?.Invoke(this, e);
        }
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance;
        public NodeGraph groundNodes;
        // Stage 1 and on: a few ground nodes on the floor (y = 0); players spawn on the first.
        internal static void Create()
        {
            instance = new GameObject("SceneInfo").AddComponent<SceneInfo>();
            instance.groundNodes = ScriptableObject.CreateInstance<NodeGraph>();
            instance.groundNodes.nodes.AddRange(new[] { Vector3.zero, new Vector3(20f, 0f, 0f), new Vector3(-20f, 0f, 0f), new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, -20f), new Vector3(25f, 0f, 25f) });
        }
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            body.transform.position = targetFootPosition;
            if (body.characterMotor) body.characterMotor.velocity = Vector3.zero;
        }
        public static void TeleportGameObject(GameObject g, Vector3 newPosition)
        {
            var b = g ? g.GetComponent<CharacterBody>() : null;
            if (b) TeleportBody(b, newPosition); else if (g) g.transform.position = newPosition;
        }
    }

    // Achievements: each [RegisterAchievement] class is installed for the local user when a run begins.
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier;
        /// <summary>
        /// Only the first two arguments are kept, so lunar coin rewards and server trackers have no
        /// effect here, unlike the game.
        /// </summary>
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        { this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier; }
    }
    public class AchievementDef { public string identifier, unlockableRewardIdentifier; }
    public abstract class BaseAchievement
    {
        public UserAchievementManager owner;
        public AchievementDef achievementDef;
        bool meets;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() => SetMeets(false);
        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }
        public void Grant() => owner?.Grant(this);
        internal void SetMeets(bool m)
        {
            if (m == meets) return;
            meets = m;
            if (m) OnBodyRequirementMet(); else OnBodyRequirementBroken();
        }
    }
    public class UserAchievementManager
    {
        readonly LocalUser user;
        public readonly List<BaseAchievement> achievements = new List<BaseAchievement>();
        internal UserAchievementManager(LocalUser u) => user = u;
        internal void Install()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Run).Assembly.GetName().Name)))
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    var r = t.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (r == null || t.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(t) || user.userProfile.HasAchievement(r.identifier)) continue;
                    var ach = (BaseAchievement)Activator.CreateInstance(t);
                    ach.owner = this;
                    ach.achievementDef = new AchievementDef { identifier = r.identifier, unlockableRewardIdentifier = r.unlockableRewardIdentifier };
                    achievements.Add(ach);
                    ach.OnInstall();
                    if (ach.LookUpRequiredBodyIndex() == BodyIndex.None) ach.SetMeets(true);
                }
            }
        }
        internal void Uninstall() { foreach (var a in achievements) a.OnUninstall(); achievements.Clear(); }
        internal void BodyChanged(BodyIndex b)
        {
            foreach (var a in achievements.ToArray()) { var req = a.LookUpRequiredBodyIndex(); a.SetMeets(req == BodyIndex.None || req == b); }
        }
        internal void Grant(BaseAchievement a)
        {
            if (!achievements.Remove(a)) return;
            a.OnUninstall();
            var d = a.achievementDef;
            user.userProfile.AddAchievement(d.identifier, false);
            var u = UnlockableCatalog.GetUnlockableDef(d.unlockableRewardIdentifier);
            if (u) user.userProfile.GrantUnlockable(u);
            Debug.Log("Achievement unlocked: " + (u ? Language.GetString(u.nameToken) + " (" + u.cachedName + ")" : d.identifier));
        }
    }
}

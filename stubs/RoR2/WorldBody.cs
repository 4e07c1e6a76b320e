// Stand-in for the game (RoR2): bodies, stats, buffs, health and damage, teams, hurtboxes. Not the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using R2API;
using UnityEngine;
namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }
    public struct TeamMask
    {
        public byte a;
        public bool HasTeam(TeamIndex t) => t >= 0 && (a & (1 << (int)t)) != 0;
        public void RemoveTeam(TeamIndex t) { if (t >= 0) a &= (byte)~(1 << (int)t); }
        public static readonly TeamMask all = new TeamMask { a = 31 };
        public static TeamMask GetEnemyTeams(TeamIndex t) { var m = all; m.RemoveTeam(t); return m; }
    }
    public class TeamComponent : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }
    public enum BuffIndex { None = -1 }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public Collider collider => GetComponent<Collider>();
    }
    public struct HurtBoxReference
    {
        /// <summary>
        /// Holds the HurtBox object itself. The game's reference instead stores the root object and
        /// a hurtbox index, so it can be resolved on another machine.
        /// </summary>
        HurtBox hurtBox;
        public static HurtBoxReference FromHurtBox(HurtBox h) => new HurtBoxReference { hurtBox = h };
        public HurtBox ResolveHurtBox() => hurtBox ? hurtBox : null;
    }
    public static class NetworkExtensions
    {
        /// <summary>
        /// Writes nothing, and the reader below always returns a default reference, so a
        /// HurtBoxReference never survives a round trip in this stub. The game serializes the
        /// reference and reads it back.
        /// </summary>
        public static void Write(this UnityEngine.Networking.NetworkWriter w, HurtBoxReference r) { }
        public static HurtBoxReference ReadHurtBoxReference(this UnityEngine.Networking.NetworkReader r) => default;
    }
    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags : uint { IgnoreFallDamage = 1 }
        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = instances.AsReadOnly();
        public static event Action<CharacterBody> onBodyStartGlobal;

        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject preferredPodPrefab, _defaultCrosshairPrefab;
        public bool isChampion, isBoss, isSprinting;
        public BodyFlags bodyFlags;
        public Transform aimOriginTransform;
        public BodyIndex bodyIndex = BodyIndex.None;
        public float baseMaxHealth = 100f, baseRegen = 1f, baseMoveSpeed = 7f, baseJumpPower = 15f, baseDamage = 12f, baseAttackSpeed = 1f, baseCrit = 1f, baseArmor,
            levelMaxHealth, levelRegen, levelDamage;
        public int baseJumpCount = 1;
        public float radius = 1f;
        public float maxHealth, regen, moveSpeed, damage, attackSpeed, crit, armor, bleedChance;
        public int maxJumpCount;
        public CharacterMaster master;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        /// <summary>
        /// Always true in this stub. In the game this depends on whether the local machine has
        /// network authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up * radius;
        public HurtBoxGroup hurtBoxGroup => GetComponentInChildren<HurtBoxGroup>(true);
        public HurtBox mainHurtBox
        {
            get
            {
                var g = hurtBoxGroup;
                var h = g && g.mainHurtBox ? g.mainHurtBox : GetComponentInChildren<HurtBox>(true);
                if (h && !h.healthComponent) h.healthComponent = healthComponent;
                return h;
            }
        }
        public string GetUserName()
        {
            var u = master && master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
            return u ? u.userName : Language.GetString(baseNameToken);
        }

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
        bool ready;
        // Stats and full health once, at spawn (CharacterMaster.Respawn) or Start, whichever comes first.
        internal void Init()
        {
            if (ready) return;
            RecalculateStats();
            ready = true;
            var h = healthComponent;
            if (h) h.health = maxHealth;
        }
        void Start() { Init(); onBodyStartGlobal?.Invoke(this); }
        void FixedUpdate()
        {
            bool changed = false;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if ((timedBuffs[i].timer -= Time.fixedDeltaTime) <= 0f) { var b = timedBuffs[i].buffIndex; timedBuffs.RemoveAt(i); Count(b, GetBuffCount(b) - 1); changed = true; }
            if (changed) RecalculateStats();
        }

        public void RecalculateStats()
        {
            var a = RecalculateStatsAPI.Raise(this);
            float oldMax = maxHealth;
            // Bodies stay at level 1, so the per-level stats add nothing.
            maxHealth = baseMaxHealth * (1f + a.healthMultAdd);
            regen = baseRegen + a.baseRegenAdd;
            moveSpeed = baseMoveSpeed * (1f + a.moveSpeedMultAdd);
            damage = baseDamage * (1f + a.damageMultAdd);
            attackSpeed = baseAttackSpeed * (1f + a.attackSpeedMultAdd);
            crit = baseCrit + a.critAdd;
            bleedChance = a.bleedChanceAdd;
            armor = baseArmor + a.armorAdd;
            maxJumpCount = baseJumpCount + a.jumpCountAdd;
            var hc = healthComponent;
            if (hc && ready && hc.alive) hc.health = Mathf.Min(hc.health + Mathf.Max(0f, maxHealth - oldMax), maxHealth);
            var sl = skillLocator;
            if (!sl) return;
            var slots = new[] { sl.primary, sl.secondary, sl.utility, sl.special };
            for (int i = 0; i < 4; i++)
                if (slots[i])
                {
                    var m = a.Slot(i);
                    slots[i].cooldownScale = a.allSkills.cooldownMultiplier * m.cooldownMultiplier;
                    slots[i].SetBonusStockFromBody(a.allSkills.bonusStockAdd + m.bonusStockAdd);
                }
        }

        // Buffs: a count per buff, and timed stacks each with its own timer.
        class TimedBuff { public BuffIndex buffIndex; public float timer; }
        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        static BuffIndex I(BuffDef d) => d ? d.buffIndex : BuffIndex.None;
        static BuffDef Def(BuffIndex i) => BuffCatalog.GetBuffDef(i);
        void Count(BuffIndex i, int n) { if (i != BuffIndex.None) buffs[i] = Math.Max(0, n); }
        public int GetBuffCount(BuffIndex i) => buffs.TryGetValue(i, out var n) ? n : 0;
        public int GetBuffCount(BuffDef d) => GetBuffCount(I(d));
        public bool HasBuff(BuffIndex i) => GetBuffCount(i) > 0;
        public bool HasBuff(BuffDef d) => HasBuff(I(d));
        public void SetBuffCount(BuffIndex i, int n) { Count(i, n); RecalculateStats(); }
        public void AddBuff(BuffIndex i) { var d = Def(i); if (i == BuffIndex.None || d && !d.canStack && HasBuff(i)) return; SetBuffCount(i, GetBuffCount(i) + 1); }
        public void AddBuff(BuffDef d) => AddBuff(I(d));
        public void RemoveBuff(BuffIndex i) { if (UnityEngine.Networking.NetworkServer.active && HasBuff(i)) SetBuffCount(i, GetBuffCount(i) - 1); }
        public void RemoveBuff(BuffDef d) => RemoveBuff(I(d));
        public void AddTimedBuff(BuffDef d, float duration) => AddTimedBuff(d, duration, int.MaxValue);
        public void AddTimedBuff(BuffDef d, float duration, int maxStacks)
        {
            var i = I(d);
            if (i == BuffIndex.None) return;
            var mine = timedBuffs.Where(t => t.buffIndex == i).ToList();
            if (!d.canStack && HasBuff(i))
            {
                if (mine.Count > 0) mine.ForEach(t => t.timer = Math.Max(t.timer, duration));
                else timedBuffs.Add(new TimedBuff { buffIndex = i, timer = duration });
                return;
            }
            if (mine.Count >= maxStacks) { mine.OrderBy(t => t.timer).First().timer = duration; return; }
            timedBuffs.Add(new TimedBuff { buffIndex = i, timer = duration });
            AddBuff(i);
        }
        public void SetTimedBuffDurationIfPresent(BuffDef d, float duration, bool withinMaxStacks = true)
        {
            foreach (var t in timedBuffs) if (t.buffIndex == I(d)) t.timer = duration;
        }
        public void ClearTimedBuffs(BuffIndex i)
        {
            int n = timedBuffs.RemoveAll(t => t.buffIndex == i);
            if (n > 0) SetBuffCount(i, GetBuffCount(i) - n);
        }
        public void ClearTimedBuffs(BuffDef d) => ClearTimedBuffs(I(d));
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 1f, barrier;
        public bool godMode;
        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullCombinedHealth => body ? body.maxHealth : health;
        public float combinedHealth => health + barrier;
        /// <summary>
        /// Divides health alone by max health and leaves barrier out. The game's fraction divides
        /// combined health, barrier included, by full combined health.
        /// </summary>
        public float combinedHealthFraction => fullCombinedHealth > 0f ? health / fullCombinedHealth : 0f;

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Run_TakeDamage(this, damageInfo, (s, d) => s.TakeDamageOrig(d));
        void TakeDamageOrig(DamageInfo info)
        {
            var b = body;
            if (!alive || info == null || godMode || b && b.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            // Damage is doubled on a crit and then taken only from barrier and then health. Armor
            // never reduces it, and BypassArmor changes nothing here. The game scales damage down
            // by armor and also has a shield layer.
            float dmg = info.damage * (info.crit ? 2f : 1f), before = combinedHealth, left = dmg;
            float fromBarrier = Mathf.Min(barrier, left); barrier -= fromBarrier; left -= fromBarrier;
            health -= left;
            if ((info.damageType.damageType & DamageType.NonLethal) != 0 && health < 1f) health = Mathf.Min(1f, before);
            if (health < 0f) health = 0f;
            var motor = GetComponent<CharacterMotor>();
            if (motor) motor.velocity += info.force / motor.mass;
            var report = new DamageReport(info, this, before - combinedHealth);
            GlobalEventManager.ServerDamageDealt(report);
            if (!alive) Die();
        }
        /// <summary>
        /// Deactivates and destroys the body at once. The game instead runs its death handling and
        /// death events rather than destroying the body here.
        /// </summary>
        void Die()
        {
            health = barrier = 0f;
            var b = body;
            if (b) { b.gameObject.SetActive(false); Destroy(b.gameObject); }
        }
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullCombinedHealth);
            return health - before;
        }
        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default)
        {
            if (!alive) return;
            health = 0f;
            Die();
        }
    }

    [Flags] public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, Stun1s = 32, BleedOnHit = 64, IgniteOnHit = 128, BypassBlock = 4096,
        DoT = 32768, OutOfBounds = 65536
    }
    public enum DamageTypeExtended : uint { Generic = 0 }
    [Flags] public enum DamageSource : uint { Primary = 1, Secondary = 2, Utility = 4, Special = 8 }
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageTypeCombo t, DamageTypeExtended e, DamageSource s) { damageType = t.damageType; damageTypeExtended = e; damageSource = s; }
        public static DamageTypeCombo Generic => default;
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo { damageSource = DamageSource.Utility };
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo { damageSource = DamageSource.Special };
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t };
        public static implicit operator ulong(DamageTypeCombo c) => (ulong)c.damageType | (ulong)c.damageTypeExtended << 32;
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo { damageType = a.damageType | b.damageType, damageTypeExtended = a.damageTypeExtended | b.damageTypeExtended, damageSource = a.damageSource | b.damageSource };
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageTypeCombo b) => new DamageTypeCombo { damageType = a.damageType & b.damageType, damageTypeExtended = a.damageTypeExtended & b.damageTypeExtended, damageSource = a.damageSource & b.damageSource };
    }
    public enum DamageColorIndex : byte { Default, Heal, Void }
    public struct ProcChainMask { }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position, force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }
    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public float damageDealt;
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo; this.victim = victim; this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager _instance;
        public static GlobalEventManager instance => _instance ? _instance : _instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
        public static event Action<DamageReport> onServerDamageDealt;
        internal static void ServerDamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
        /// <summary>
        /// Both hit hooks are empty in this stub, so no on-hit effects ever apply. In the game they
        /// handle on-hit item and debuff procs.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }
}

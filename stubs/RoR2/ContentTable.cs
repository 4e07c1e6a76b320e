// Stand-in for the game (RoR2): the game's own content, a small table of placeholders that Addressables and LegacyResourcesAPI read. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;
namespace RoR2
{
    /// <summary>
    /// Only the paths registered in GameContentTable resolve here; any other path, or an asset that
    /// is not of the asked type, gives null, while the game holds its full asset set.
    /// </summary>
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object => GameContentTable.Load(path, typeof(T)) as T;
    }
    internal static class GameContentTable
    {
        internal static readonly Sprite blank = new Sprite { name = "texBlankIcon" };
        static readonly Dictionary<string, Lazy<Object>> table = new Dictionary<string, Lazy<Object>>();
        // Each entry: its keys (address and/or legacy path, '|'-separated) and how to make it, once.
        static void Add(string keys, Func<Object> make) { var l = new Lazy<Object>(make); foreach (var k in keys.Split('|')) table[k] = l; }
        internal static Object Load(string key, Type type) => key != null && table.TryGetValue(key, out var l) && type.IsInstanceOfType(l.Value) ? l.Value : null;
        static T Get<T>(string key) where T : Object => (T)Load(key, typeof(T));

        static GameObject P(string name, params Type[] comps) => new GameObject(name, true, comps.Prepend(typeof(Transform)).ToArray());
        static GameObject Child(GameObject parent, string name, params Type[] comps) { var c = P(name, comps); c.transform.SetParent(parent.transform, false); return c; }
        static T Def<T>(string name, Action<T> set) where T : ScriptableObject { var d = ScriptableObject.CreateInstance<T>(); d.name = name; set(d); return d; }
        static BuffDef Buff(string name) => Def<BuffDef>(name, b => b.iconSprite = blank);
        static SkillDef Skill(string name) => Def<SkillDef>(name, s => { s.skillName = name; s.icon = blank; });
        static GameObject Effect(string name, float duration = 2f)
        {
            var g = P(name, typeof(EffectComponent), typeof(VFXAttributes), typeof(DestroyOnTimer));
            g.GetComponent<DestroyOnTimer>().duration = duration;
            return g;
        }
        static GameObject Ghost(string name) { var g = P(name, typeof(ProjectileGhostController)); Child(g, "Mesh", typeof(MeshFilter), typeof(MeshRenderer)); return g; }
        static GameObject Projectile(string name, GameObject ghost, float speed, float lifetime, params Type[] comps)
        {
            var g = P(name, new[] { typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileSimple) }.Concat(comps).ToArray());
            g.GetComponent<ProjectileController>().ghostPrefab = ghost;
            var s = g.GetComponent<ProjectileSimple>();
            s.desiredForwardSpeed = speed; s.lifetime = lifetime;
            return g;
        }
        static ProjectileImpactExplosion Explosion(GameObject g, float radius, float lifetime)
        {
            var e = g.AddComponent<ProjectileImpactExplosion>();
            e.blastRadius = radius; e.blastDamageCoefficient = 1f; e.blastProcCoefficient = 1f; e.lifetime = lifetime;
            return e;
        }
        /// <summary>
        /// Builds a minimal body with two state machines, one model, and a single hurt box that is
        /// also the bullseye. Its per-level stats are fixed fractions of the base ones: 30% of
        /// health, 20% of regen and 20% of damage.
        /// </summary>
        static GameObject Body(string name, float health, float regen, float speed, float damage)
        {
            var g = P(name, typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent), typeof(CharacterMotor), typeof(CharacterDirection),
                typeof(InputBankTest), typeof(ModelLocator), typeof(SkillLocator), typeof(SetStateOnHurt), typeof(NetworkStateMachine), typeof(CameraTargetParams), typeof(CapsuleCollider));
            var b = g.GetComponent<CharacterBody>();
            b.baseNameToken = name.ToUpperInvariant() + "_NAME";
            b.baseMaxHealth = health; b.baseRegen = regen; b.baseMoveSpeed = speed; b.baseDamage = damage;
            b.levelMaxHealth = health * 0.3f; b.levelRegen = regen * 0.2f; b.levelDamage = damage * 0.2f;
            var body = g.AddComponent<EntityStateMachine>();
            body.customName = "Body";
            body.initialStateType = body.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = g.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            var hurt = g.GetComponent<SetStateOnHurt>();
            hurt.targetStateMachine = body; hurt.idleStateMachine = new[] { weapon };
            g.GetComponent<NetworkStateMachine>().stateMachines = new[] { body, weapon };
            var modelBase = Child(g, "ModelBase");
            var model = Child(modelBase, "mdl" + name.Replace("Body", ""), typeof(Animator), typeof(CharacterModel), typeof(ChildLocator), typeof(HurtBoxGroup));
            var hurtBox = Child(model, "HurtBox", typeof(CapsuleCollider), typeof(HurtBox)).GetComponent<HurtBox>();
            hurtBox.healthComponent = g.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            var group = model.GetComponent<HurtBoxGroup>();
            hurtBox.hurtBoxGroup = group; group.hurtBoxes = new[] { hurtBox }; group.mainHurtBox = hurtBox; group.bullseyeCount = 1;
            var locator = g.GetComponent<ModelLocator>();
            locator.modelTransform = model.transform; locator.modelBaseTransform = modelBase.transform;
            return g;
        }

        static GameContentTable()
        {
            foreach (var (keys, name) in new[] {
                ("RoR2/Base/Common/bdArmorBoost.asset", "bdArmorBoost"), ("BuffDefs/WarCryBuff", "bdWarCryBuff"), ("BuffDefs/FullCrit", "bdFullCrit"),
                ("RoR2/Base/Common/bdBleeding.asset|BuffDefs/Bleeding", "bdBleeding"), ("RoR2/DLC1/Common/Buffs/bdBlinded.asset", "bdBlinded"), ("BuffDefs/Cripple", "bdCripple"),
                ("RoR2/Base/AttackSpeedOnCrit/bdAttackSpeedOnCrit.asset|BuffDefs/AttackSpeedOnCrit", "bdAttackSpeedOnCrit"), ("RoR2/Base/Common/bdImmune.asset|BuffDefs/Immune", "bdImmune") })
                Add(keys, () => Buff(name));
            Add("BuffDefs/HiddenInvincibility", () => RoR2Content.Buffs.HiddenInvincibility);
            Add("BuffDefs/CloakSpeed", () => RoR2Content.Buffs.CloakSpeed);
            foreach (var name in new[] { "Bandit2/Bandit2SerratedShivs", "Commando/CommandoBodyRoll", "Toolbot/ToolbotBodyStunDrone", "Bandit2/ThrowSmokebomb", "Bandit2/ResetRevolver" })
                Add("RoR2/Base/" + name + ".asset", () => Skill(name.Split('/')[1]));
            Add("RoR2/DLC1/Molotov/Molotov.asset", () => Def<EquipmentDef>("Molotov", e => e.pickupIconSprite = blank));
            Add("RoR2/Base/StickyBomb/StickyBomb.asset", () => Def<ItemDef>("StickyBomb", i => i.pickupIconSprite = blank));
            Add("RoR2/Base/Shaders/HGStandard.shader", () => new Shader { name = "Hopoo Games/Deferred/Standard" });
            Add("RoR2/Base/Common/VFX/Ghost/matGhostEffect.mat", () => new Material((Shader)null) { name = "matGhostEffect" });

            foreach (var key in new[] { "RoR2/Base/StunChanceOnHit/ImpactStunGrenade.prefab|Prefabs/Effects/ImpactEffects/ImpactStunGrenade", "RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab",
                "RoR2/Base/ExecuteLowHealthElite/OmniImpactExecute.prefab", "RoR2/Base/Commando/OmniExplosionVFXCommandoGrenade.prefab", "RoR2/Base/Huntress/HuntressBlinkEffect.prefab",
                "RoR2/Base/Bandit2/HitsparkBandit.prefab", "RoR2/Base/Bandit2/TracerBandit2Shotgun.prefab", "RoR2/Base/Bandit2/TracerBanditPistol.prefab",
                "RoR2/Base/Bandit2/MuzzleflashBandit2.prefab", "RoR2/Base/Commando/HitsparkCommando.prefab" })
                Add(key, () => Effect(key.Split('|')[0].Split('/').Last().Replace(".prefab", "")));
            Add("RoR2/Base/Bandit2/Bandit2SmokeBombMini.prefab", () => { var g = Effect("Bandit2SmokeBombMini", 4f); g.AddComponent<ShakeEmitter>(); Child(g, "Particles", typeof(ParticleSystem), typeof(ParticleSystemRenderer)); return g; });
            Add("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab|Prefabs/HuntressTrackingIndicator", () => { var g = P("HuntressTrackingIndicator"); Child(g, "Sprite", typeof(SpriteRenderer)); return g; });
            Add("Prefabs/NetworkedObjects/SurvivorPod", () => P("SurvivorPod"));
            Add("Prefabs/Crosshair/StandardCrosshair", () => P("StandardCrosshair", typeof(RectTransform)));
            Add("RoR2/Base/Bandit2/Bandit2ShivGhost.prefab|Prefabs/ProjectileGhosts/Bandit2ShivGhost", () => Ghost("Bandit2ShivGhost"));

            Add("RoR2/DLC1/PrimarySkillShuriken/ShurikenProjectile.prefab|Prefabs/Projectiles/ShurikenProjectile", () =>
                Projectile("ShurikenProjectile", Ghost("ShurikenGhost"), 60f, 5f, typeof(ProjectileSteerTowardTarget), typeof(ProjectileDirectionalTargetFinder)));
            // The shiv's ghost comes from the shared table entry, so the shiv projectile and the
            // ghost entry reuse one ghost object; the other projectiles build their own ghosts.
            Add("RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab|Prefabs/Projectiles/Bandit2ShivProjectile", () => Projectile("Bandit2ShivProjectile", Get<GameObject>("Prefabs/ProjectileGhosts/Bandit2ShivGhost"), 100f, 5f));
            Add("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab|Prefabs/Projectiles/CommandoGrenadeProjectile", () =>
            {
                var g = Projectile("CommandoGrenadeProjectile", Ghost("CommandoGrenadeGhost"), 40f, 5f);
                var e = Explosion(g, 11f, 5f);
                e.impactEffect = e.explosionEffect = Get<GameObject>("RoR2/Base/Commando/OmniExplosionVFXCommandoGrenade.prefab");
                return g;
            });
            Add("RoR2/DLC1/Molotov/MolotovProjectileDotZone.prefab|Prefabs/Projectiles/MolotovProjectileDotZone", () =>
            {
                var g = P("MolotovProjectileDotZone", typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileDotZone));
                var z = g.GetComponent<ProjectileDotZone>();
                z.lifetime = 5f; z.damageCoefficient = 1f; z.resetFrequency = 1f; z.overlapProcCoefficient = 0.5f;
                return g;
            });
            Add("RoR2/DLC1/Molotov/MolotovSingleProjectile.prefab|Prefabs/Projectiles/MolotovSingleProjectile", () =>
            {
                var g = Projectile("MolotovSingleProjectile", Ghost("MolotovSingleGhost"), 30f, 5f);
                var e = Explosion(g, 5f, 5f);
                e.destroyOnWorld = e.destroyOnEnemy = true;
                return g;
            });
            Add("RoR2/Base/StickyBomb/StickyBomb.prefab|Prefabs/Projectiles/StickyBomb", () =>
            {
                var g = Projectile("StickyBomb", Ghost("StickyBombGhost"), 30f, 10f);
                var e = Explosion(g, 10f, 10f);
                e.timerAfterImpact = true; e.lifetimeAfterImpact = 1.5f;
                return g;
            });

            Add("Prefabs/CharacterBodies/CommandoBody", () =>
            {
                var g = Body("CommandoBody", 110f, 1f, 7f, 12f);
                var dust = P("GenericFootstepDust", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
                var mat = new Material((Shader)null) { name = "matGenericFootstepDust" };
                mat.SetColor("_TintColor", Color.white); mat.SetTexture("_RemapTex", null);
                dust.GetComponent<ParticleSystemRenderer>().sharedMaterial = mat;
                g.GetComponent<ModelLocator>().modelTransform.gameObject.AddComponent<FootstepHandler>().footstepDustPrefab = dust;
                return g;
            });
            Add("Prefabs/CharacterMasters/CommandoMonsterMaster", () =>
            {
                var g = Master("CommandoMonsterMaster", Get<GameObject>("Prefabs/CharacterBodies/CommandoBody"));
                g.AddComponent<BaseAI>(); g.AddComponent<AISkillDriver>();
                return g;
            });
        }
        static GameObject Master(string name, GameObject body)
        {
            var g = P(name, typeof(Inventory), typeof(CharacterMaster));
            var m = g.GetComponent<CharacterMaster>();
            m.bodyPrefab = body; m.teamIndex = TeamIndex.Monster;
            return g;
        }

        // The game's own content pack: the buffs the mod uses and a plain enemy.
        internal static ContentPack GamePack()
        {
            var p = new ContentPack { identifier = "RoR2.BaseContent" };
            p.buffDefs.Add(new[] { RoR2Content.Buffs.Cloak, RoR2Content.Buffs.CloakSpeed, RoR2Content.Buffs.Slow50, RoR2Content.Buffs.HiddenInvincibility });
            var master = Master("LemurianMaster", Body("LemurianBody", 80f, 0.6f, 7f, 11f));
            p.bodyPrefabs.Add(new[] { master.GetComponent<CharacterMaster>().bodyPrefab });
            p.masterPrefabs.Add(new[] { master });
            return p;
        }
    }
}

// Stand-in for the game (RoR2): projectiles over the flat floor (straight, grenades arc, homing knives). Not the game.
using System;
using System.Linq;
using UnityEngine;
namespace RoR2
{
    public class TeamFilter : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }
}
namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
    }

    /// <summary>
    /// Unlike the game's manager, this one always instantiates the projectile locally at once, with
    /// no networking. It copies only the owner, target, team and damage values onto the new object.
    /// </summary>
    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();
        public void FireProjectile(FireProjectileInfo i)
        {
            if (!i.projectilePrefab) return;
            var g = UnityEngine.Object.Instantiate(i.projectilePrefab, i.position, i.rotation);
            var pc = g.GetComponent<ProjectileController>();
            if (pc) pc.owner = i.owner;
            if (i.target) { var t = g.GetComponent<ProjectileTargetComponent>(); (t ? t : g.AddComponent<ProjectileTargetComponent>()).target = i.target.transform; }
            var tf = g.GetComponent<TeamFilter>();
            if (!tf) tf = g.AddComponent<TeamFilter>();
            var tc = i.owner ? i.owner.GetComponent<TeamComponent>() : null;
            tf.teamIndex = tc ? tc.teamIndex : TeamIndex.None;
            var pd = g.GetComponent<ProjectileDamage>();
            if (!pd) return;
            pd.damage = i.damage; pd.crit = i.crit; pd.force = i.force;
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        [NonSerialized] public GameObject owner;
        public TeamFilter teamFilter => GetComponent<TeamFilter>();
        internal TeamIndex team => teamFilter ? teamFilter.teamIndex : TeamIndex.None;
        internal DamageInfo Damage(float coefficient, float proc)
        {
            var pd = GetComponent<ProjectileDamage>();
            return new DamageInfo
            {
                attacker = owner, inflictor = gameObject, damage = pd ? pd.damage * coefficient : 0f, crit = pd && pd.crit, procCoefficient = procCoefficient * proc,
                position = transform.position, force = transform.forward * (pd ? pd.force : 0f), damageType = pd ? pd.damageType : default
            };
        }
        // Hit an enemy (hurtBox) or the floor (null).
        internal void Impact(CharacterBody victim)
        {
            var pie = GetComponent<ProjectileImpactExplosion>();
            if (pie) { pie.Impact(victim); return; }
            if (victim) victim.healthComponent.TakeDamage(Damage(1f, 1f));
            Destroy(gameObject);
        }
    }
    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }
    public class ProjectileGhostController : MonoBehaviour { }
    public class ProjectileTargetComponent : MonoBehaviour { public Transform target; }
    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public float rotationSpeed = 180f;
        void FixedUpdate()
        {
            var t = GetComponent<ProjectileTargetComponent>();
            var h = t && t.target ? t.target.GetComponent<HurtBox>() : null;
            if (!h || !h.healthComponent || !h.healthComponent.body) return;
            var to = h.healthComponent.body.corePosition - transform.position;
            if (to != Vector3.zero) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), rotationSpeed * Time.fixedDeltaTime);
        }
    }
    /// <summary>
    /// allowTargetLoss is never read in this stub: once a target is set it is kept, and the search
    /// runs every physics step.
    /// </summary>
    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookRange = 20f, lookCone = 20f;
        public bool allowTargetLoss;
        void FixedUpdate()
        {
            var t = GetComponent<ProjectileTargetComponent>();
            if (t && t.target) return;
            var pc = GetComponent<ProjectileController>();
            var s = new BullseyeSearch { searchOrigin = transform.position, searchDirection = transform.forward, maxDistanceFilter = lookRange, maxAngleFilter = lookCone,
                teamMaskFilter = TeamMask.GetEnemyTeams(pc ? pc.team : TeamIndex.None), sortMode = BullseyeSearch.SortMode.Angle };
            s.RefreshCandidates();
            var h = s.GetResults().FirstOrDefault();
            if (h) (t ? t : gameObject.AddComponent<ProjectileTargetComponent>()).target = h.transform;
        }
    }

    /// <summary>
    /// Unlike the game, where projectiles move by rigidbody physics and hit colliders, this stub
    /// sweeps a segment each step. A hit is a living, non-allied body whose core lies within 1 unit
    /// of that segment, or the floor at y = 0. The projectile stops at whichever comes first.
    /// </summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        float age;
        bool stopped, flying;
        Vector3 velocity;
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if ((age += dt) >= lifetime) { Destroy(gameObject); return; }
            if (stopped) return;
            var pc = GetComponent<ProjectileController>();
            // Grenades (those that explode) fall in an arc under the game's gravity; the rest fly where they face.
            if (!GetComponent<ProjectileImpactExplosion>()) velocity = transform.forward * desiredForwardSpeed;
            else if (!flying) { flying = true; velocity = transform.forward * desiredForwardSpeed; }
            else velocity += Physics.gravity * dt;
            Vector3 a = transform.position, ab = velocity * dt;
            float tHit = a.y + ab.y < 0f ? (a.y <= 0f ? 0f : a.y / -ab.y) : 2f;
            CharacterBody victim = null;
            foreach (var b in CharacterBody.readOnlyInstancesList)
            {
                if (!b || !b.healthComponent || !b.healthComponent.alive || pc && (b.gameObject == pc.owner || b.teamComponent && b.teamComponent.teamIndex == pc.team)) continue;
                var c = b.corePosition;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(c - a, ab) / ab.sqrMagnitude) : 0f;
                if (t < tHit && (a + ab * t - c).sqrMagnitude <= 1f) { tHit = t; victim = b; }
            }
            if (tHit > 1f) { transform.position = a + ab; return; }
            transform.position = a + ab * tHit;
            stopped = true;
            if (pc) pc.Impact(victim); else Destroy(gameObject);
        }
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, childrenDamageCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public Vector3 bonusBlastForce;
        public GameObject explosionEffect, childrenProjectilePrefab;
        public bool fireChildren, childrenInheritDamageType;
        public int childrenCount;
        public event Action<BlastAttack, BlastAttack.Result> OnProjectileExplosion;
        bool done;
        protected void Detonate()
        {
            if (done) return;
            done = true;
            var pc = GetComponent<ProjectileController>();
            var pd = GetComponent<ProjectileDamage>();
            Vector3 p = transform.position;
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = p, scale = blastRadius }, true);
            var d = pc ? pc.Damage(blastDamageCoefficient, blastProcCoefficient) : new DamageInfo { inflictor = gameObject };
            var blast = new BlastAttack
            {
                attacker = d.attacker, inflictor = gameObject, teamIndex = pc ? pc.team : TeamIndex.None, position = p, radius = blastRadius,
                baseDamage = d.damage, baseForce = pd ? pd.force * blastDamageCoefficient : 0f, bonusForce = bonusBlastForce, crit = d.crit,
                procCoefficient = d.procCoefficient, falloffModel = falloffModel, damageType = d.damageType
            };
            var r = blast.Fire();
            OnProjectileExplosion?.Invoke(blast, r);
            if (fireChildren && childrenProjectilePrefab)
                for (int i = 0; i < childrenCount; i++)
                    ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                    {
                        projectilePrefab = childrenProjectilePrefab, position = p, rotation = Quaternion.identity, owner = d.attacker,
                        damage = pd ? pd.damage * childrenDamageCoefficient : 0f, crit = d.crit
                    });
            Destroy(gameObject);
        }
    }

    public class ProjectileImpactExplosion : ProjectileExplosion
    {
        public GameObject impactEffect;
        public float lifetime, lifetimeAfterImpact;
        public bool timerAfterImpact, destroyOnEnemy = true, detonateOnEnemy, destroyOnWorld, impactOnWorld = true;
        float age, fuse;
        bool hasImpact;
        internal void Impact(CharacterBody victim)
        {
            if (victim ? destroyOnEnemy || detonateOnEnemy : destroyOnWorld) { Detonate(); return; }
            if (hasImpact || !victim && !impactOnWorld) return;
            hasImpact = true;
            if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, transform.position, Vector3.up, true);
        }
        /// <summary>
        /// The impact effect is always spawned facing straight up here, whatever the surface that
        /// was hit.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            age += dt;
            if (timerAfterImpact && hasImpact) fuse += dt;
            if (age >= lifetime || timerAfterImpact && hasImpact && fuse >= lifetimeAfterImpact) Detonate();
        }
    }

    /// <summary>
    /// Unlike the game's zone, which hits whatever overlaps its hit boxes, this stub damages
    /// enemies whose core lies within a fixed 5 unit radius, once every 1 / resetFrequency seconds.
    /// </summary>
    public class ProjectileDotZone : MonoBehaviour
    {
        public float damageCoefficient = 1f, overlapProcCoefficient = 1f, resetFrequency = 1f, lifetime = 5f;
        float age, timer;
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if ((timer -= dt) <= 0f)
            {
                timer = resetFrequency > 0f ? 1f / resetFrequency : 1f;
                var pc = GetComponent<ProjectileController>();
                if (pc)
                    foreach (var b in Hits.Find(pc.team, pc.owner, AttackerFiltering.NeverHitSelf, x => (x.corePosition - transform.position).sqrMagnitude <= 25f))
                        b.healthComponent.TakeDamage(pc.Damage(damageCoefficient, overlapProcCoefficient));
            }
            if ((age += dt) >= lifetime) Destroy(gameObject);
        }
    }
}

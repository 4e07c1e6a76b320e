// Stand-in for the game (RoR2): blast and overlap attacks, hitboxes, target search. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2.Audio;
using UnityEngine;
namespace RoR2
{
    public enum AttackerFiltering { Default, NeverHitSelf }

    internal static class Hits
    {
        // Live enemy bodies of `team` (self excluded unless filtering says otherwise) matching `inside`.
        internal static List<CharacterBody> Find(TeamIndex team, GameObject attacker, AttackerFiltering f, Func<CharacterBody, bool> inside) =>
            CharacterBody.readOnlyInstancesList.Where(b => b && b.healthComponent && b.healthComponent.alive
                && (b.gameObject == attacker && f != AttackerFiltering.Default ? f != AttackerFiltering.NeverHitSelf
                    : team == TeamIndex.None || !b.teamComponent || b.teamComponent.teamIndex != team)
                && inside(b)).ToList();
        internal static void Deal(object carrier, CharacterBody b, DamageInfo d)
        {
            DamageAPI.CopyModdedDamageTypes(carrier, d);
            b.healthComponent.TakeDamage(d);
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        /// <summary>
        /// Empty here, while RoR2's result reports hitCount and hitPoints.
        /// </summary>
        public struct Result { }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public bool crit;
        public DamageTypeCombo damageType;
        public Result Fire()
        {
            // A body is hit only if its core position lies within the radius. RoR2 tests the blast
            // sphere against hurtbox colliders, so a large body whose centre is outside is missed
            // here.
            foreach (var b in Hits.Find(teamIndex, attacker, attackerFiltering, x => (x.corePosition - position).sqrMagnitude <= radius * radius))
            {
                Vector3 c = b.corePosition, dir = (c - position).normalized;
                float n = radius > 0f ? (c - position).magnitude / radius : 0f;
                float f = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(n) : falloffModel == FalloffModel.SweetSpot ? (n > 0.5f ? 0.25f : 1f) : 1f;
                Hits.Deal(this, b, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit, procCoefficient = procCoefficient, position = c,
                    force = dir * baseForce * f + bonusForce * f, damageType = damageType
                });
            }
            return default;
        }
    }

    public class HitBox : MonoBehaviour
    {
        internal bool Contains(Vector3 p) { var l = transform.InverseTransformPoint(p); return Mathf.Abs(l.x) <= 0.5f && Mathf.Abs(l.y) <= 0.5f && Mathf.Abs(l.z) <= 0.5f; }
    }
    public class HitBoxGroup : MonoBehaviour { public string groupName; public HitBox[] hitBoxes = new HitBox[0]; }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public Vector3 forceVector;
        public float pushAwayForce, damage = 1f, procCoefficient = 1f;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            var from = attacker ? attacker.transform.position : hitBoxGroup.transform.position;
            // A body counts as hit only when its core position lies inside a hitbox's unit cube in
            // local space. RoR2 tests hitboxes against hurtbox colliders, so edge contacts are
            // missed here.
            var hit = Hits.Find(teamIndex, attacker, AttackerFiltering.NeverHitSelf, b => !ignored.Contains(b.healthComponent) && hitBoxGroup.hitBoxes.Any(h => h && h.Contains(b.corePosition)));
            foreach (var b in hit)
            {
                ignored.Add(b.healthComponent);
                Vector3 c = b.corePosition, away = c - from; away.y = 0f;
                Hits.Deal(this, b, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient, position = c,
                    force = forceVector + pushAwayForce * away.normalized, damageType = damageType
                });
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, c, -away.normalized, true);
                if (impactSound != NetworkSoundEventIndex.Invalid) EffectManager.SimpleSoundEffect(impactSound, c, true);
                hitResults?.Add(b.mainHurtBox);
            }
            return hit.Count > 0;
        }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public CharacterBody viewer;
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true, filterByDistinctEntity;
        public SortMode sortMode = SortMode.Distance;
        List<HurtBox> found = new List<HurtBox>();
        public void RefreshCandidates()
        {
            var c = new List<(HurtBox h, float d, float a)>();
            foreach (var b in CharacterBody.readOnlyInstancesList.ToArray())
            {
                if (!b || !b.healthComponent || !b.healthComponent.alive || !teamMaskFilter.HasTeam(b.teamComponent ? b.teamComponent.teamIndex : TeamIndex.None)) continue;
                var h = b.mainHurtBox;
                if (!h) continue;
                var v = h.transform.position - searchOrigin;
                float d = v.magnitude, a = searchDirection == Vector3.zero ? 0f : Vector3.Angle(searchDirection, v);
                if (d > maxDistanceFilter || a > maxAngleFilter) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, b.corePosition, LayerIndex.world.mask)) continue;
                c.Add((h, d, a));
            }
            if (sortMode != SortMode.None) c.Sort((x, y) => Key(x.d, x.a).CompareTo(Key(y.d, y.a)));
            found = c.Select(x => x.h).ToList();
        }
        float Key(float d, float a) => sortMode == SortMode.Distance ? d : sortMode == SortMode.Angle ? a : d * (1f + a / 45f);
        public void FilterOutGameObject(GameObject g) => found.RemoveAll(h => !h || h.healthComponent && h.healthComponent.gameObject == g || h.gameObject == g);
        public IEnumerable<HurtBox> GetResults() => found;
    }
}

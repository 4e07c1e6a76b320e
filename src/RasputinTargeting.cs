/*
 * Finds enemies with BullseyeSearch. Each search excludes the caller's own object, requires line
 * of sight and keeps only hurtboxes with a living health component. AimedEnemy picks the best
 * living target in a cone along the aim ray. When the cone finds nothing, it falls back to the
 * single nearest living enemy within 14 units of the body's core.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinTargeting
    {
        /// <summary>
        /// A 180-degree cone makes the search cover every direction, so searchDirection has no
        /// effect. Results are sorted nearest first. The body must have a TeamComponent.
        /// </summary>
        public static List<HurtBox> NearbyEnemies(CharacterBody body, Vector3 origin, float range, int max)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                viewer = body,
                searchOrigin = origin,
                searchDirection = Vector3.forward,
                maxDistanceFilter = range,
                maxAngleFilter = 180f,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = true,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.Distance,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            // Dead entries are removed before Take, so max counts living enemies only.
            return search.GetResults().Where(h => h && h.healthComponent && h.healthComponent.alive).Take(max).ToList();
        }

        /// <summary>
        /// Enemy under the cursor for tracking.
        /// </summary>
        public static HurtBox AimedEnemy(CharacterBody body, Ray aim, float range, float cone)
        {
            // Sorting by distance and angle favors targets close to the aim line.
            BullseyeSearch search = new BullseyeSearch
            {
                viewer = body,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = range,
                maxAngleFilter = cone,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                filterByLoS = true,
                filterByDistinctEntity = true,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            HurtBox target = search.GetResults().FirstOrDefault(h => h && h.healthComponent && h.healthComponent.alive);
            // The fallback searches from the body's core, not from the aim origin.
            return target ? target : NearbyEnemies(body, body.corePosition, 14f, 1).FirstOrDefault();
        }
    }
}

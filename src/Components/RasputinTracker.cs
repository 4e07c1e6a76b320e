/*
 * Picks an enemy for a lock-on skill and shows an indicator on it. Ten times a second FixedUpdate
 * casts the aim ray, and Search first keeps the current target if it is alive, in range, in the
 * keep cone and not blocked by world geometry. Otherwise it tries an aim-cone search, then a
 * nearest-enemy search around the body. RasputinTrackingSkillDef enables the tracker on assignment
 * and disables it on unassignment. It also allows the skill to run only while the tracker reports
 * a target; disabling the tracker clears that target.
 */
using System.Linq;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin.Components {

    // Huntress-style tracking: aim-cone search first, fall back to a radial
    // nearest search so enemies at point-blank (or off to the side) still count.
    [RequireComponent(typeof(CharacterBody))]
    public class RasputinTracker : MonoBehaviour {

        public float maxRange = RasputinStaticValues.executionRange;
        public float trackAngle = RasputinStaticValues.executionTrackAngle;
        public float keepAngle = RasputinStaticValues.executionKeepAngle;
        public float fallbackRange = RasputinStaticValues.executionFallbackRange;
        /// <summary>
        /// Searches per second. At 10, a search runs once every 0.1 s.
        /// </summary>
        public float updateFrequency = 10f;

        private CharacterBody body;
        private InputBankTest inputBank;
        private TeamComponent teamComponent;
        private Indicator indicator;
        private HurtBox target;
        private float stopwatch;
        private readonly BullseyeSearch search = new BullseyeSearch();

        public HurtBox GetTrackingTarget() => target;

        private void Awake() {
            body = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            teamComponent = GetComponent<TeamComponent>();

            // When the custom indicator asset is missing, the Huntress tracking indicator is
            // loaded instead.
            GameObject indicatorPrefab = RasputinAssets.trackingIndicatorPrefab
                ? RasputinAssets.trackingIndicatorPrefab
                : LegacyResourcesAPI.Load<GameObject>("Prefabs/HuntressTrackingIndicator");
            indicator = new Indicator(gameObject, indicatorPrefab);
            // The indicator starts in whatever enabled state the component has at Awake; OnEnable
            // and OnDisable keep it in step afterwards.
            indicator.active = enabled;
        }

        private void OnEnable() {
            if (indicator != null) indicator.active = true;
        }

        private void OnDisable() {
            if (indicator != null) {
                indicator.active = false;
                indicator.targetTransform = null;
            }
            // Clearing the target makes the skill def's HasTarget false immediately, so the skill
            // cannot fire while tracking is off.
            target = null;
        }

        private void OnDestroy() {
            if (indicator != null) indicator.active = false;
        }

        private void FixedUpdate() {
            stopwatch += Time.fixedDeltaTime;
            // The stopwatch is reset to 0 rather than reduced, so any time beyond the interval is
            // dropped.
            if (stopwatch < 1f / updateFrequency) return;
            stopwatch = 0f;

            if (!inputBank || !teamComponent) return;

            Ray aim = new Ray(inputBank.aimOrigin, inputBank.aimDirection);
            target = Search(aim);
            if (indicator != null) indicator.targetTransform = target ? target.transform : null;
        }

        private static bool Alive(HurtBox h) => h && h.healthComponent && h.healthComponent.alive;

        private HurtBox Search(Ray aim) {
            // Sticky: a target already in the aim cone survives a continuous grenade stream
            if (Alive(target)) {
                Vector3 to = target.transform.position - aim.origin;
                // The squared range is scaled by 1.1, which lets a held target stay about 5%
                // farther away in distance than a new one could be found. The keep angle is
                // checked separately from the search cone.
                if (to.sqrMagnitude <= maxRange * maxRange * 1.1f && Vector3.Angle(aim.direction, to) <= keepAngle
                    && Visible(aim.origin, target)) {
                    return target;
                }
            }

            // 1) direct search along the aim, enemies only, filtered to visible
            search.teamMaskFilter = TeamMask.GetEnemyTeams(teamComponent.teamIndex);
            search.viewer = body;
            search.filterByLoS = true;
            search.filterByDistinctEntity = true;
            search.searchOrigin = aim.origin;
            search.searchDirection = aim.direction;
            search.sortMode = BullseyeSearch.SortMode.DistanceAndAngle;
            search.maxDistanceFilter = maxRange;
            search.maxAngleFilter = trackAngle;
            search.RefreshCandidates();
            // Removes the tracker's own body from the candidates.
            search.FilterOutGameObject(gameObject);
            // The first result that is still alive wins; dead hurtboxes are skipped and not
            // returned.
            HurtBox hit = search.GetResults().FirstOrDefault(Alive);
            if (hit) return hit;

            // 2) radial fallback: nearest visible enemy, no aim or angle constraint
            search.searchOrigin = body ? body.corePosition : aim.origin;
            search.sortMode = BullseyeSearch.SortMode.Distance;
            search.maxDistanceFilter = fallbackRange;
            search.maxAngleFilter = 180f;
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            return search.GetResults().FirstOrDefault(Alive);
        }

        private static bool Visible(Vector3 from, HurtBox h) {
            // Only world geometry blocks the line, and the line ends at the hurtbox transform's
            // position.
            return !Physics.Linecast(from, h.transform.position, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }
    }

    // SkillDef plumbing so the skill only fires with a lock. The tracker is
    // enabled while this skill is assigned and disabled when it is unassigned.
    public class RasputinTrackingSkillDef : SkillDef {

        /// <summary>
        /// Holds the tracker found on assignment, so later readiness checks avoid another component
        /// lookup.
        /// </summary>
        protected class InstanceData : SkillDef.BaseSkillInstanceData {
            public RasputinTracker tracker;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot) {
            RasputinTracker tracker = skillSlot.GetComponent<RasputinTracker>();
            // The tracker is enabled only while this skill occupies the slot.
            if (tracker) tracker.enabled = true;
            return new InstanceData { tracker = tracker };
        }

        public override void OnUnassigned([NotNull] GenericSkill skillSlot) {
            if (skillSlot.skillInstanceData is InstanceData data && data.tracker) {
                data.tracker.enabled = false;
            }
            base.OnUnassigned(skillSlot);
        }

        /// <summary>
        /// If the slot's object has no RasputinTracker, this is always false and the skill can
        /// never be executed or become ready.
        /// </summary>
        private static bool HasTarget([NotNull] GenericSkill skillSlot) {
            return skillSlot.skillInstanceData is InstanceData data && data.tracker
                && data.tracker.GetTrackingTarget();
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot) {
            return HasTarget(skillSlot) && base.CanExecute(skillSlot);
        }

        /// <summary>
        /// Readiness also requires a lock, so the skill shows as not ready whenever no target is
        /// tracked.
        /// </summary>
        public override bool IsReady([NotNull] GenericSkill skillSlot) {
            return base.IsReady(skillSlot) && HasTarget(skillSlot);
        }
    }
}

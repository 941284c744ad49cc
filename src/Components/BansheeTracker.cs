/*
 * Picks the target shown by the indicator and read by BansheeTrackerSkillDef. On a fixed rate,
 * while the body is airborne and no internal cooldown runs, it searches along the aim ray for the
 * nearest enemy in line of sight within the distance and angle limits. When grounded or on
 * cooldown the search is skipped and the previous target is kept, not cleared.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using RoR2.Skills;
using BansheeMod.BansheeCharacter.Content;

namespace BansheeMod.BansheeCharacter.Components
{
    public class BansheeTracker : MonoBehaviour {
        public float maxTrackingDistance = 60f;
        public float maxTrackingAngle = 40f;
        /// <summary>
        /// Searches per second; at 10, one search every 0.1 seconds.
        /// </summary>
        public float trackerUpdateFrequency = 10f;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private HurtBox trackingTarget;
        private CharacterBody characterBody;
        private TeamComponent teamComponent;
        private InputBankTest inputBank;
        private float trackerUpdateStopwatch;
        private Indicator indicator;
        /// <summary>
        /// Seconds left during which searches are skipped; set from outside through
        /// SetInternalCooldown.
        /// </summary>
        private float internalCooldown = 0f;

        public void SetInternalCooldown(float cooldown) {
            this.internalCooldown = cooldown;
        }

        private void Awake() {
            this.indicator = new Indicator(base.gameObject, BansheeAssets.bansheeIndicator);
        }

        private void Start() {
            this.characterBody = base.GetComponent<CharacterBody>();
            this.inputBank = base.GetComponent<InputBankTest>();
            this.teamComponent = base.GetComponent<TeamComponent>();
        }

        public HurtBox GetTrackingTarget() {
            return this.trackingTarget;
        }

        private void OnEnable() {
            this.indicator.active = true;
        }

        private void OnDisable() {
            this.indicator.active = false;
        }

        private void FixedUpdate() {
            // Counts down each physics step, and is clamped to zero on the step after it goes
            // below zero.
            if(this.internalCooldown > 0f) {
                this.internalCooldown -= Time.fixedDeltaTime;
            }else {
                this.internalCooldown = 0f;
            }
            this.trackerUpdateStopwatch += Time.fixedDeltaTime;
            if (this.trackerUpdateStopwatch >= 1f / this.trackerUpdateFrequency) {
                // Subtracting the period instead of resetting to zero keeps the average rate
                // exact. With 0.02-second steps and a 0.1-second period, this gives one search
                // every five steps.
                this.trackerUpdateStopwatch -= 1f / this.trackerUpdateFrequency;
                Ray aimRay = new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection);
                this.SearchForTarget(aimRay);
                this.indicator.targetTransform = this.trackingTarget ? this.trackingTarget.transform : null;
            }
        }

        private void SearchForTarget(Ray aimRay) {
            // Only airborne, off-cooldown bodies search; otherwise trackingTarget keeps its last
            // value.
            if(!this.characterBody.characterMotor.isGrounded &&  internalCooldown <= 0f) {
                this.search.teamMaskFilter = TeamMask.GetUnprotectedTeams(this.teamComponent.teamIndex);
                this.search.filterByLoS = true;
                this.search.searchOrigin = aimRay.origin;
                this.search.searchDirection = aimRay.direction;
                this.search.sortMode = BullseyeSearch.SortMode.Distance;
                this.search.maxDistanceFilter = this.maxTrackingDistance;
                this.search.maxAngleFilter = this.maxTrackingAngle;
                this.search.RefreshCandidates();
                // Removes the tracker's own body from the candidates.
                this.search.FilterOutGameObject(base.gameObject);
                // Results are sorted by distance, so the first is the nearest; with no candidates
                // the target becomes null.
                this.trackingTarget = this.search.GetResults().FirstOrDefault();
            }
        }
    }
}

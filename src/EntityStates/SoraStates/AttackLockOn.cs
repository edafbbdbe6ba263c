/*
 * Marks the nearest enemy near the aim line with a floating target sprite and exposes it through
 * GetTrackingTarget. Awake builds the marker from a cloned tracking indicator prefab. FixedUpdate
 * re-runs a line-of-sight BullseyeSearch from the aim ray trackerUpdateFrequency times a second
 * and moves the marker to the result.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using R2API;

namespace EntityStates.SoraStates
{
    public class AttackLockOn : MonoBehaviour
    {
        public float maxTrackingDistance = 20f;
        public float maxTrackingAngle = 300f;
        public float trackerUpdateFrequency = 10f;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private HurtBox trackingTarget;
        private CharacterBody characterBody;
        private TeamComponent teamComponent;
        private InputBankTest inputBank;
        private float trackerUpdateStopwatch;
        private Indicator indicatorA;

        private void Awake()
        {
            GameObject gameObject = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/HuntressTrackingIndicator"), "AttackTarget");
            // Every sprite in the clone is blanked and set to white, and then only the first
            // renderer found gets the attack target sprite, so the other parts of the prefab draw
            // nothing.
            foreach (SpriteRenderer spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.sprite = null;
                spriteRenderer.color = new Color(1f, 1f, 1f);
            }
            gameObject.GetComponentInChildren<SpriteRenderer>().sprite = Sora.Assets.TargetAttack;

            this.indicatorA = new Indicator(base.gameObject, gameObject);
        }

        private void Start()
        {
            this.characterBody = base.GetComponent<CharacterBody>();
            // Every search reads the input bank and the team component, so this object must carry
            // both.
            this.inputBank = base.GetComponent<InputBankTest>();
            this.teamComponent = base.GetComponent<TeamComponent>();
            this.indicatorA.active = true;
        }

        public HurtBox GetTrackingTarget()
        {
            return trackingTarget;
        }

        private void OnEnable()
        {
            this.indicatorA.active = true;
        }

        private void OnDisable()
        {
            this.indicatorA.active = false;
        }

        private void FixedUpdate()
        {
            this.trackerUpdateStopwatch += Time.fixedDeltaTime;
            if (this.trackerUpdateStopwatch >= 1f / this.trackerUpdateFrequency)
            {
                // Subtracting one period instead of resetting keeps the rate steady: at 10
                // searches a second the period is 0.1 s, so with a 0.02 s step a search runs every
                // fifth step.
                this.trackerUpdateStopwatch -= 1f / this.trackerUpdateFrequency;
                Ray aimRay = new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection);
                this.SearchForTarget(aimRay);
                // A missing result clears the marker's target rather than leaving it on the last
                // enemy.
                this.indicatorA.targetTransform = this.trackingTarget ? this.trackingTarget.transform : null;
            }
        }

        private void SearchForTarget(Ray aimRay)
        {
            this.search.teamMaskFilter = TeamMask.GetUnprotectedTeams(this.teamComponent.teamIndex);
            this.search.filterByLoS = true;
            this.search.searchOrigin = aimRay.origin;
            this.search.searchDirection = aimRay.direction;
            this.search.sortMode = BullseyeSearch.SortMode.Distance;
            this.search.maxDistanceFilter = this.maxTrackingDistance;
            this.search.maxAngleFilter = this.maxTrackingAngle;
            this.search.RefreshCandidates();
            this.search.FilterOutGameObject(base.gameObject);
            // Results come sorted by distance with this body removed, so the first one is the
            // nearest valid enemy, or null when none qualify.
            this.trackingTarget = this.search.GetResults().FirstOrDefault<HurtBox>();
        }
    }
}

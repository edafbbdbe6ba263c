/*
 * Tracks a magic target the same way the attack lock-on does, but through a narrow 20-degree cone
 * that reaches 60 units instead of a short, wide search. The marker is a cloned tracking indicator
 * that shows the magic target sprite. It is refreshed from the aim ray trackerUpdateFrequency
 * times a second, and GetTrackingTarget reads the hurt box it finds.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using R2API;

namespace EntityStates.SoraStates
{
    public class MagicLockOn : MonoBehaviour
    {
        public float maxTrackingDistance = 60f;
        public float maxTrackingAngle = 20f;
        public float trackerUpdateFrequency = 10f;
        private readonly BullseyeSearch search = new BullseyeSearch();
        private HurtBox trackingTarget;
        private CharacterBody characterBody;
        private TeamComponent teamComponent;
        private InputBankTest inputBank;
        private float trackerUpdateStopwatch;
        private Indicator indicatorM;

        private void Awake()
        {
            GameObject gameObject = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/HuntressTrackingIndicator"), "MagicTarget");
            // All renderers are cleared and whitened first, so only the renderer that receives the
            // magic sprite stays visible.
            foreach (SpriteRenderer spriteRenderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.sprite = null;
                spriteRenderer.color = new Color(1f, 1f, 1f);
            }
            gameObject.GetComponentInChildren<SpriteRenderer>().sprite = Sora.Assets.TargetMagic;

            this.indicatorM = new Indicator(base.gameObject, gameObject);
        }

        private void Start()
        {
            this.characterBody = base.GetComponent<CharacterBody>();
            this.inputBank = base.GetComponent<InputBankTest>();
            this.teamComponent = base.GetComponent<TeamComponent>();
            this.indicatorM.active = true;
        }

        public HurtBox GetTrackingTarget()
        {
            return trackingTarget;
        }

        private void OnEnable()
        {
            this.indicatorM.active = true;
        }

        private void OnDisable()
        {
            this.indicatorM.active = false;
        }

        private void FixedUpdate()
        {
            this.trackerUpdateStopwatch += Time.fixedDeltaTime;
            if (this.trackerUpdateStopwatch >= 1f / this.trackerUpdateFrequency)
            {
                // Leftover time carries into the next period, so searches keep the 0.1 s rhythm at
                // the default frequency even when physics steps don't divide it evenly.
                this.trackerUpdateStopwatch -= 1f / this.trackerUpdateFrequency;
                Ray aimRay = new Ray(this.inputBank.aimOrigin, this.inputBank.aimDirection);
                this.SearchForTarget(aimRay);
                // The marker follows the chosen hurt box, or is detached when the search came back
                // empty.
                this.indicatorM.targetTransform = this.trackingTarget ? this.trackingTarget.transform : null;
            }
        }

        private void SearchForTarget(Ray aimRay)
        {
            // Only teams the owner's team can damage are considered, and line of sight must be
            // clear from the aim origin.
            this.search.teamMaskFilter = TeamMask.GetUnprotectedTeams(this.teamComponent.teamIndex);
            this.search.filterByLoS = true;
            this.search.searchOrigin = aimRay.origin;
            this.search.searchDirection = aimRay.direction;
            this.search.sortMode = BullseyeSearch.SortMode.Distance;
            this.search.maxDistanceFilter = this.maxTrackingDistance;
            this.search.maxAngleFilter = this.maxTrackingAngle;
            this.search.RefreshCandidates();
            this.search.FilterOutGameObject(base.gameObject);
            // FirstOrDefault on the distance-sorted results picks the closest candidate left after
            // removing this body, or null.
            this.trackingTarget = this.search.GetResults().FirstOrDefault<HurtBox>();
        }
    }
}

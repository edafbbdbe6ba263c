// Stand-in for the game's target searches: a cone search over the bullseye hurtboxes and a sphere
// search over all hurtboxes. Line of sight is always clear.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        public struct CandidateInfo
        {
            public HurtBox hurtBox;
            public Vector3 position;
            public float dot;
            public float distanceSqr;
        }

        public TeamMask teamMaskFilter = TeamMask.all;
        /// <summary>
        /// No code in this stub reads this flag. In the game, setting it drops any hurtbox that
        /// world geometry hides from the search origin.
        /// </summary>
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public SortMode sortMode = SortMode.Distance;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float minAngleFilter;
        public float maxAngleFilter = 180f;

        public IEnumerable<CandidateInfo> candidatesEnumerable { get; set; } = Enumerable.Empty<CandidateInfo>();

        public void RefreshCandidates()
        {
            Vector3 direction = searchDirection.normalized;
            float minDot = Mathf.Cos(Mathf.Clamp(maxAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            float maxDot = Mathf.Cos(Mathf.Clamp(minAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            var list = new List<CandidateInfo>();
            foreach (var hurtBox in HurtBox.Live())
            {
                if (!hurtBox.isBullseye || !teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 position = hurtBox.transform.position;
                Vector3 offset = position - searchOrigin;
                float distanceSqr = offset.sqrMagnitude;
                if (distanceSqr < minDistanceFilter * minDistanceFilter || distanceSqr > maxDistanceFilter * maxDistanceFilter) continue;
                float dot = distanceSqr > 0f && direction != Vector3.zero ? Vector3.Dot(direction, offset.normalized) : 1f;
                if (dot < minDot || dot > maxDot + 1e-6f) continue;
                list.Add(new CandidateInfo { hurtBox = hurtBox, position = position, dot = dot, distanceSqr = distanceSqr });
            }
            IEnumerable<CandidateInfo> sorted = list;
            switch (sortMode)
            {
                case SortMode.Distance: sorted = list.OrderBy(c => c.distanceSqr); break;
                case SortMode.Angle: sorted = list.OrderByDescending(c => c.dot); break;
                case SortMode.DistanceAndAngle: sorted = list.OrderByDescending(c => c.dot).ThenBy(c => c.distanceSqr); break;
            }
            if (filterByDistinctEntity) sorted = sorted.GroupBy(c => c.hurtBox.healthComponent).Select(g => g.First());
            candidatesEnumerable = sorted.ToList();
        }

        /// <summary>Drops the candidates whose health component is on this object.</summary>
        public void FilterOutGameObject(GameObject gameObject) =>
            candidatesEnumerable = candidatesEnumerable.Where(c => c.hurtBox.healthComponent.gameObject != gameObject);

        public IEnumerable<HurtBox> GetResults() => candidatesEnumerable.Select(c => c.hurtBox);
    }

    public class SphereSearch
    {
        public struct Candidate
        {
            public HurtBox hurtBox;
            public Vector3 position;
            public float distanceSqr;
        }

        public class SearchData
        {
            internal Candidate[] candidates = new Candidate[0];
            public int candidatesCount { get; internal set; }

            public ref Candidate GetCandidate(int i) => ref candidates[i];

            public void RemoveCandidate(int i)
            {
                for (int k = i; k < candidatesCount - 1; k++) candidates[k] = candidates[k + 1];
                candidatesCount--;
                candidates[candidatesCount] = default;
            }

            internal IEnumerable<Candidate> All => candidates.Take(candidatesCount);

            internal void Set(IEnumerable<Candidate> list)
            {
                candidates = list.ToArray();
                candidatesCount = candidates.Length;
            }
        }

        public Vector3 origin;
        public float radius;
        /// <summary>Held: every hurtbox counts as being on the entity layer the code asks for.</summary>
        public LayerMask mask;
        public SearchData searchData = new SearchData();

        public SphereSearch RefreshCandidates()
        {
            var list = new List<Candidate>();
            foreach (var hurtBox in HurtBox.Live())
            {
                Vector3 position = hurtBox.transform.position;
                float distanceSqr = (position - origin).sqrMagnitude;
                if (distanceSqr <= radius * radius) list.Add(new Candidate { hurtBox = hurtBox, position = position, distanceSqr = distanceSqr });
            }
            searchData.Set(list);
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            searchData.Set(searchData.All.Where(c => teamMask.HasTeam(c.hurtBox.teamIndex)));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            searchData.Set(searchData.All.OrderBy(c => c.distanceSqr));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            searchData.Set(searchData.All.GroupBy(c => c.hurtBox.healthComponent).Select(g => g.First()));
            return this;
        }

        public HurtBox[] GetHurtBoxes() => searchData.All.Select(c => c.hurtBox).ToArray();
    }
}

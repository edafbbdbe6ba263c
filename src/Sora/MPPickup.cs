using RoR2;
using UnityEngine;

namespace Sora
{
    public class MPPickup : MonoBehaviour {
        public GameObject baseObject;
        public TeamFilter teamFilter;
        private bool used;

        private void Awake()
        {
            teamFilter = this.GetComponent<TeamFilter>();
        }

        /// <summary>
        /// Fires every physics step while the collider overlaps. Destroying baseObject ends the
        /// pickup, and used keeps it to one grant until the destroy takes effect.
        /// </summary>
        private void OnTriggerStay(Collider collider)
        {
            SoraBehaviour sora = collider.GetComponent<SoraBehaviour>();
            if (sora && !used)
            {
                used = true;
                // Only colliders carrying a SoraBehaviour collect the MP.
                sora.AddMP(sora.immunityMPGain);
                EffectManager.SimpleMuzzleFlash(Prefabs.mpEffect, collider.gameObject, "base", false);
                GameObject.Destroy(baseObject);
            }
        }
    }
}

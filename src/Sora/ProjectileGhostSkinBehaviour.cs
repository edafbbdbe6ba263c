/*
 * Makes a projectile ghost copy the owner's look by putting the owner's skinned mesh and material
 * onto the ghost's own SkinnedMeshRenderer. The authority transform and owner may not be set when
 * the ghost is enabled, so FixedUpdate resolves them step by step. Once owner is set, no further
 * lookup runs.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace Sora
{
    internal class ProjectileGhostSkinBehaviour : MonoBehaviour
    {
        private ProjectileGhostController ghost;
        private ProjectileController controller;
        private GameObject owner;

        private void OnEnable()
        {
            ghost = GetComponent<ProjectileGhostController>();
        }

        private void FixedUpdate()
        {
            if (!controller && ghost && ghost.authorityTransform)
            {
                controller = ghost.authorityTransform.GetComponent<ProjectileController>();
            }

            if (ghost && controller && !owner)
            {
                // Once owner is set, the copy is not attempted again, even if the checks below
                // stop it.
                owner = controller.owner;

                if (owner)
                {
                    CharacterBody ownerBody = owner.GetComponent<CharacterBody>();
                    if (ownerBody && ownerBody.modelLocator && ownerBody.modelLocator.modelTransform)
                    {
                        CharacterModel characterModel = ownerBody.modelLocator.modelTransform.GetComponent<CharacterModel>();
                        if (characterModel)
                        {
                            // Uses renderer slot 1 of the owner's model; if that renderer is not a
                            // SkinnedMeshRenderer, the cast gives null and nothing is copied.
                            SkinnedMeshRenderer smr = characterModel.baseRendererInfos[1].renderer as SkinnedMeshRenderer;
                            if (smr)
                            {
                                SkinnedMeshRenderer dummy = GetComponentInChildren<SkinnedMeshRenderer>();
                                dummy.sharedMesh = smr.sharedMesh;
                                dummy.material = smr.material;
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Static extension helpers: one fires an OverlapAttack only while an animator float marks the
 * hitbox active, some prune SphereSearch and BullseyeSearch candidates, and the rest reassign
 * shaders, textures and materials. Most return the object they were given, so calls can be
 * chained.
 */
using System.Collections.Generic;
using R2API;
using R2API.Networking;
using RoR2;
using UnityEngine;
using RoR2.UI;
using RoR2.Networking;
using System.Linq;

namespace Sora
{
    static class Extensions
    {
        public static bool FireMeleeOverlap(this OverlapAttack attack, Animator animator, string mecanimHitboxActiveParameter, List<HurtBox> hitResults = null)
        {
            bool result = false;
            // Fires only when the animator exists and the named float is above 0.1; otherwise
            // nothing fires and false is returned.
            if (animator && animator.GetFloat(mecanimHitboxActiveParameter) > 0.1f)
            {
                result = attack.Fire(hitResults);
            }
            return result;
        }
        public static SphereSearch FilterOutDead(this SphereSearch s)
        {
            // Walks backward so that RemoveCandidate at i cannot shift candidates not yet visited.
            for (int i = s.searchData.candidatesCount - 1; i >= 0; i--)
            {
                ref SphereSearch.Candidate candidate = ref s.searchData.GetCandidate(i);
                // Starts at e = i, so the first test compares the candidate with itself; one that
                // is not alive or has health at or below zero is removed there, and the break
                // moves on to the next i.
                for (int e = i; e >= 0; e--)
                {
                    ref SphereSearch.Candidate target = ref s.searchData.GetCandidate(e);

                    if (candidate.hurtBox.healthComponent == target.hurtBox.healthComponent && candidate.hurtBox && candidate.hurtBox.healthComponent && !candidate.hurtBox.healthComponent.alive
                        || candidate.hurtBox.healthComponent.health <= 0f)
                    {
                        s.searchData.RemoveCandidate(i);
                        break;
                    }
                }
            }
            return s;
        }
        public static SphereSearch FilterOutHurtBox(this SphereSearch s, HurtBox target)
        {
            // Stops after the first match from the end, so only the highest-indexed candidate for
            // target is removed.
            for (int i = s.searchData.candidatesCount - 1; i >= 0; i--)
            {
                ref SphereSearch.Candidate candidate = ref s.searchData.GetCandidate(i);

                if (candidate.hurtBox == target)
                {
                    s.searchData.RemoveCandidate(i);
                    break;
                }
            }
            return s;
        }
        /// <summary>
        /// Applies an 'alive' filter based on the enumerator that is active
        /// </summary>
        public static void FilterOutDeadEnemies(this BullseyeSearch b)
        {
            // Where is deferred: the filter runs over the sequence present now, but only when the
            // search later enumerates it.
            b.candidatesEnumerable = b.candidatesEnumerable.Where(v => v.hurtBox.healthComponent.alive);
        }
        public static Material SetWavyClothShader(this Material m)
        {
            m.shader = Prefabs.wavyCloth;
            return m;
        }
        public static Material SetStandardShader(this Material m)
        {
            m.shader = Prefabs.hgStandard;
            return m;
        }
        /// <summary>
        /// m needs at least three materials: index 0 for the first child MeshRenderer, 1 for the
        /// trail and 2 for the particle renderer.
        /// </summary>
        public static GameObject NewSyringe(this GameObject g, params Material[] m)
        {
            g.GetComponentsInChildren<MeshRenderer>()[0].material = m[0];
            g.GetComponent<TrailRenderer>().material = m[1];
            g.GetComponent<ParticleSystemRenderer>().material = m[2];

            return g;
        }
        public static Material SwapTexture(this Material m, Texture2D t)
        {
            m.mainTexture = t;
            return m;
        }
        public static GameObject SwapMaterials(this GameObject g, Material[] m)
        {
            Renderer[] ren = g.GetComponentsInChildren<Renderer>();

            for(int i = 0; i < ren.Length; i++) //no foreach, we're messing with the array index
            {
                // Matched by index, so m needs at least ren.Length entries; a null entry leaves
                // that renderer alone, so {a, null, c} changes renderers 0 and 2 only.
                if(m[i])
                    ren[i].material = m[i];
            }
            return g;
        }
        public static float Mult(this float f, float mult = 100f)
        {
            return f * mult;
        }
        public static Color ToRGB255(this Color c, string title, string body)
        {
            // Converts 0–255 components to 0–1, e.g. (255, 128, 0) becomes (1, about 0.502, 0);
            // alpha is not copied, and this constructor sets it to 1.
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f);
        }
        public static void SetStrings(this TooltipProvider t, string title, string body)
        {
            t.overrideTitleText = title;
            t.overrideBodyText = body;
        }
    }
}

/*
 * Crosshair that finds the SoraBehaviour on the HUD's target body at Start, then on each physics
 * step enables only the Magic image whose index equals that behaviour's currentMagic.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sora
{
    internal class CrosshairBehaviour : CrosshairController
    {
        public Image[] Nibs;
        public Image[] Magic;
        public SoraBehaviour behaviour;

        private void Start()
        {
            HudElement element = GetComponent<HudElement>();
            if (element && element.targetBodyObject)
            {
                behaviour = element.targetBodyObject.GetComponent<SoraBehaviour>();
            }
        }

        private void FixedUpdate()
        {
            if (behaviour)
            {
                // With three images and currentMagic 1, only Magic[1] is shown; a value outside
                // the array hides all of them.
                for (int i = 0; i < Magic.Length; i++) Magic[i].enabled = behaviour.currentMagic == i;
            }
        }
    }
}

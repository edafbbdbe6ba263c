/*
 * Holds the character in an idle state while the shared SoraBehaviour reports canInterrupt. The
 * authority copy returns to the main state once that flag clears.
 */
using RoR2;
using EntityStates;
using EntityStates.Mage;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace Sora
{
    class BodyInterruptState : BaseState
    {
        SoraBehaviour behaviour;

        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = GetComponent<SoraBehaviour>();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!behaviour.canInterrupt && isAuthority)
            {
                // The flag is rechecked every tick, so the character leaves on the first tick
                // after canInterrupt goes false.
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only requests at Vehicle priority or higher can replace this state while the
            // interrupt lasts.
            return InterruptPriority.Vehicle;
        }
    }
}

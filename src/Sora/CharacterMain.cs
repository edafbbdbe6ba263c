/*
 * Replaces the default main movement state. On the authority it hands off to BodyInterruptState
 * whenever SoraBehaviour.canInterrupt is set. It starts GlideState once jump has been held long
 * enough while air control is enabled. It also eases any downward speed toward the Mage jetpack
 * hover speed, reusing the same constants GlideState uses.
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
    class CharacterMain : GenericCharacterMain
    {
        float stopwatch;
        SoraBehaviour behaviour;

        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = GetComponent<SoraBehaviour>();
        }

        public override void HandleMovements()
        {
            base.HandleMovements();

            if (isAuthority)
            {
                if (behaviour.canInterrupt)
                {
                    outer.SetNextState(new BodyInterruptState());
                    // Returning here skips the glide count and the fall easing for the tick in
                    // which the interrupt state is queued.
                    return;
                }

                // Counting starts only 0.45 s into the state and only while air control isn't
                // disabled. Any tick without jump held resets the count, so jump must be held
                // without a break for 0.4 s, for example 20 ticks at a 0.02 s step.
                if (fixedAge >= 0.45f && !characterBody.characterMotor.disableAirControlUntilCollision && inputBank.jump.down)
                {
                    stopwatch += Time.fixedDeltaTime;
                }
                else
                {
                    stopwatch = 0f;
                }

                if (stopwatch >= 0.4f)
                {
                    outer.SetNextState(new GlideState());
                }

                float velocityY = this.characterMotor.velocity.y;
                if (!characterBody.characterMotor.disableAirControlUntilCollision && velocityY < 0f)
                {
                    // Falling speed moves toward hoverVelocity by hoverAcceleration divided by
                    // yVelocityDeacceleration per second, so a larger divisor gives a slower ease
                    // into the hover. Upward speed is left untouched.
                    velocityY = Mathf.MoveTowards(velocityY, EntityStates.Mage.JetpackOn.hoverVelocity, EntityStates.Mage.JetpackOn.hoverAcceleration / behaviour.yVelocityDeacceleration * Time.fixedDeltaTime);
                    this.characterMotor.velocity = new Vector3(this.characterMotor.velocity.x, velocityY, this.characterMotor.velocity.z);
                }
            }
        }
    }
}

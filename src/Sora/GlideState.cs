/*
 * Glide movement state entered from CharacterMain. While jump stays held, it pushes the body along
 * the move input scaled by glideSpeed and eases falls toward the Mage hover speed. During the
 * glide, landing and footstep sounds are muted and the model's glide animation is on. The state
 * ends back in main when jump is released, or when SoraBehaviour.canExecute is true and primary or
 * a ready secondary, utility or special is pressed. OnExit writes the sound strings back and turns
 * the glide flag off.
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
    class GlideState : GenericCharacterMain
    {
        SoraBehaviour behaviour;
        FootstepHandler footstepHandler;
        Rewired.Player player;

        public override void OnEnter()
        {
            base.OnEnter();

            // The Rewired player of the first local user is read for raw stick axes, which drive
            // the glide blend values in HandleMovements.
            LocalUser firstLocalUser = LocalUserManager.GetFirstLocalUser();
            NetworkUser networkUser = ((firstLocalUser != null) ? firstLocalUser.currentNetworkUser : null);

            if (networkUser && networkUser.inputPlayer != null)
            {
                this.player = networkUser.inputPlayer;
            }

            if (sfxLocator)
            {
                // Emptying the landing and footstep event strings silences those sounds for the
                // glide; OnExit writes the play events back.
                sfxLocator.landingSound = "";
            }

            footstepHandler = modelLocator.modelTransform.GetComponent<FootstepHandler>();
            
            if (footstepHandler)
            {
                footstepHandler.baseFootstepString = "";
            }

            behaviour = GetComponent<SoraBehaviour>();

            modelAnimator.SetBool("glide", true);
        }

        public override void FixedUpdate()
        {
            if (isAuthority && behaviour.canExecute)
            {
                // Primary only needs to be held, while secondary, utility and special also need a
                // ready stock to cancel the glide.
                if (inputBank.skill1.down || (inputBank.skill2.down && skillLocator.secondary.IsReady() || (inputBank.skill3.down && skillLocator.utility.IsReady()) || (inputBank.skill4.down && skillLocator.special.IsReady())))
                {
                    outer.SetNextStateToMain();
                }
            }
                base.FixedUpdate();
        }

        public override void HandleMovements()
        {
            base.HandleMovements();

            if (isAuthority && behaviour)
            {
                float yaxis = player.GetAxis(1);
                float xaxis = player.GetAxis(0);
                // Both ternaries pass any nonzero axis through unchanged and keep zero as zero, so
                // upSpeed and rightSpeed get the raw stick values.
                float up = yaxis > 0f || yaxis < 0f ? yaxis : 0f;
                float right = xaxis > 0f || xaxis < 0f ? xaxis : 0f;

                modelAnimator.SetFloat("upSpeed", up);
                modelAnimator.SetFloat("rightSpeed", right);

                // Releasing jump is the normal way out of the glide; no fall or landing check is
                // made here.
                if (!inputBank.jump.down)
                {
                    outer.SetNextStateToMain();
                }
            }

            // isMoving is cleared every tick after the base movement update, so the model doesn't
            // report moving while gliding.
            modelAnimator.SetBool("isMoving", false);

            // Glide travel is added as root motion on top of normal movement. For example,
            // moveSpeedStat 7, glideSpeed 2 and a 0.02 s tick push the body 0.28 units along the
            // move vector per tick.
            characterMotor.rootMotion += characterDirection.moveVector * moveSpeedStat * behaviour.glideSpeed * Time.fixedDeltaTime;

            float velocityY = this.characterMotor.velocity.y;

            // Only downward speed is changed, so rising keeps its momentum. The divisor is
            // glideyVelocityDeacceleration rather than CharacterMain's yVelocityDeacceleration,
            // which lets the glide fall at its own rate.
            if (velocityY < 0f)
            {
                velocityY = Mathf.MoveTowards(velocityY, EntityStates.Mage.JetpackOn.hoverVelocity, EntityStates.Mage.JetpackOn.hoverAcceleration / behaviour.glideyVelocityDeacceleration * Time.fixedDeltaTime);
                this.characterMotor.velocity = new Vector3(this.characterMotor.velocity.x, velocityY, this.characterMotor.velocity.z);
            }
        }
        
        public override void OnExit()
        {
            if (sfxLocator)
            {
                sfxLocator.landingSound = "Play_char_land";
            }

            if (footstepHandler)
            {
                footstepHandler.baseFootstepString = "Play_player_footstep";
            }

            modelAnimator.SetBool("glide", false);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Requests below Stun priority can't replace the glide.
            return InterruptPriority.Stun;
        }
    }
}

/*
 * Keeps per-body dodge, run and attack flags and refreshes them every physics step: touching the
 * ground restores dodging and attacking, and a cleared run or attack flag returns once its
 * countdown runs out.
 */
using UnityEngine;

namespace EntityStates.SoraStates
{
    public class AerialDodgeHandler : MonoBehaviour
    {
        public float cdRun;
        public bool canAttack;
        public float cdAttack;

        public bool canDodge = true;
        public bool canRun = true;
        public RoR2.CharacterMotor characterMotor;

        private void Start()
        {
            this.characterMotor = base.transform.root.GetComponentInChildren<RoR2.CharacterMotor>();
        }

        private void FixedUpdate()
        {
            if (this.characterMotor.isGrounded)
            {
                this.canDodge = true;
                this.canAttack = true;
            }

            if (this.canRun)
            {
                // The timer is held at 1.5 while running is allowed, so every lockout lasts a full
                // 1.5 seconds, which is 75 steps at a 0.02 second physics step.
                this.cdRun = 1.5f;
            }
            else
            {
                this.cdRun -= Time.fixedDeltaTime;
                if (this.cdRun <= 0f)
                {
                    this.canRun = true;
                    this.cdRun = 1.5f;
                }
            }

            if(this.canAttack)
            {
                this.cdAttack = 1.2f;
            }
            else
            {
                this.cdAttack -= Time.fixedDeltaTime;
                if(this.cdAttack <= 0f)
                {
                    this.canAttack = true;
                    this.cdAttack = 0.6f;
                }
            }
        }
    }
}

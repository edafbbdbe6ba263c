/*
 * Splits the utility input into a roll or a held dash. Utility waits on the authority: if the key
 * is released it hands straight to Dodge, and if it is still held at 0.15s it hands to Dash. Dodge
 * and Dash move the body along the input direction captured at entry, using root motion scaled by
 * a curve and a clamped move speed. Both grant invincibility early on, and both restore canExecute
 * and clear canInterrupt on exit. DashEnd only waits 0.5s before returning to main.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Sora
{
    internal class Utility : SoraBaseState
    {
        /// <summary>
        /// Tells OnExit whether Dodge or Dash has taken over responsibility for resetting the
        /// behaviour flags.
        /// </summary>
        private bool handedOn;

        public override void OnEnter()
        {
            base.OnEnter();
            behaviour.canExecute = false;
            // Cleared by Dodge and Dash on exit, or by this state if it ends before handing on.
            behaviour.canInterrupt = true;
            // A roll of 75 or below plays a dodge voice line, except on shadow copies.
            if (RoR2Application.rng.RangeInt(0, 100) <= 75 && !shadow)
            {
                AkSoundEngine.PostEvent(riku ? Sounds.Play_Riku_VO_Dodge : jp_VO ? Sounds.Play_Sora_VO_JP_Dodge : Sounds.Play_Sora_VO_EN_Dodge, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
            {
                bool stayDash = inputBank.skill3.down;
                if (stayDash)
                {
                    if (fixedAge >= 0.15f)
                    {
                        handedOn = true;
                        outer.SetNextState(new Dash());
                    }
                }
                else
                {
                    // If the key is already up on the first authority tick, the roll starts at
                    // once.
                    handedOn = true;
                    outer.SetNextState(new Dodge());
                }
            }
        }

        public override void OnExit()
        {
            if (!handedOn)
            {
                behaviour.canExecute = true;
                behaviour.canInterrupt = false;
            }
            base.OnExit();
        }

        /// <summary>
        /// Lower than the PrioritySkill used by Dodge, so this brief choosing state is easier to
        /// interrupt.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }

    internal class Dodge : SoraBaseState
    {
        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("FullBody, Override", "Dodge", "Utility", duration);
            // Captured once. A zero input makes each tick fall back to the current facing.
            direction = inputBank.moveVector;
            if (NetworkServer.active)
            {
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            if (isAuthority)
            {
                // Advances the utility cooldown by one second.
                skillLocator.utility.RunRecharge(1f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // With duration 0.45, invincibility ends at 0.315s, on the server.
            if (fixedAge >= duration * 0.7f && NetworkServer.active && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            if (isAuthority)
            {
                // Linear from 1 to 0. At fixedAge 0.225, t is 0.5, so the speed is half of
                // dodgeSpeed times move speed. Move speed is clamped to 7–99, so a stat of 5
                // counts as 7.
                var currentSpeed = curve.Evaluate(fixedAge / duration) * behaviour.dodgeSpeed;
                characterMotor.rootMotion += (direction == Vector3.zero ? characterDirection.forward : direction) * (currentSpeed * Mathf.Clamp(moveSpeedStat, 7, 99));

                if (fixedAge >= duration)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        public override void OnExit()
        {
            // Covers an interrupt that arrives before the 70% mark.
            if (NetworkServer.active && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            behaviour.canExecute = true;
            behaviour.canInterrupt = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public float duration = 0.45f;
        private AnimationCurve curve = AnimationCurve.Linear(0, 1, 1, 0);
    }

    internal class Dash : SoraBaseState
    {
        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            // No duration is passed, unlike Dodge.
            PlayAnimation("FullBody, Override", "Dash");
            direction = inputBank.moveVector;
            if (NetworkServer.active)
            {
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // With duration 1.0, invincibility lasts only the first 0.18s.
            if (fixedAge >= duration * 0.18f && NetworkServer.active && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            if (isAuthority)
            {
                var currentSpeed = curve.Evaluate(fixedAge / duration) * behaviour.dashSpeed;
                characterMotor.rootMotion += (direction == Vector3.zero ? characterDirection.forward : direction) * (currentSpeed * Mathf.Clamp(moveSpeedStat, 7, 99));

                // Releasing the utility key ends the dash before its full second.
                if (fixedAge >= duration || !inputBank.skill3.down)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        public override void OnExit()
        {
            // Fired on every exit, including interrupts.
            animator.SetTrigger("trigger");
            if (NetworkServer.active && base.characterBody.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            behaviour.canExecute = true;
            behaviour.canInterrupt = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Stun-level interrupts or higher can stop the dash.
            return InterruptPriority.Stun;
        }

        public float duration = 1.0f;
        /// <summary>
        /// The curve ends at 0.15 rather than 0, so the dash keeps some speed up to its last tick.
        /// </summary>
        private AnimationCurve curve = AnimationCurve.EaseInOut(0, 1, 1, 0.15f);
    }

    internal class DashEnd : SoraBaseState
    {
        private float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority returns to the main state.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }
}

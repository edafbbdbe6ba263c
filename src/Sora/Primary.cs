/*
 * Three-hit melee combo state. Each entry picks its slash animation, duration and OverlapAttack
 * from comboState and from whether SoraBehaviour reports recovery. FixedUpdate then fires the
 * overlap along the animator's Curve parameter, steers toward the current or locked target, pushes
 * the body with root motion, and freezes it in hit pause after a hit. Holding primary after a hit,
 * once the early-exit window opens, queues the next Primary through SetState. comboState is sent
 * as a byte so remote copies play the same step.
 */
using System.Collections.Generic;
using EntityStates;
using EntityStates.Merc;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace Sora
{
    internal class Primary : SoraBaseState
    {
        [SerializeField]
        private float forceMagnitude = GroundLight.forceMagnitude;
        [SerializeField]
        private float hitPauseDuration = GroundLight.hitPauseDuration;

        /// <summary>
        /// Set by SetState on the queued state before it enters; only 3 counts as the finisher,
        /// which wraps the next step back to 1.
        /// </summary>
        [SerializeField]
        public int comboState = 1; //1,2,3

        private float stopwatch;
        private float attackDuration;
        private float earlyExitDuration;

        private OverlapAttack overlapAttack;

        private float hitPauseTimer;
        private bool isInHitPause;
        private bool hasSwung;
        private bool hasHit;

        /// <summary>
        /// Recovery raises both coefficients: a normal hit deals 2.75x damage (3.25x on the
        /// finisher), a recovery hit 3.25x (3.85x on the finisher).
        /// </summary>
        private float comboDamageCoefficient
        {
            get
            {
                return inRecovery ? 3.25f : 2.75f;
            }
        }

        private float comboFinisherDamageCoefficient
        {
            get
            {
                return inRecovery ? 3.85f : 3.25f;
            }
        }

        public bool comboFinisher
        {
            get
            {
                return comboState == 3;
            }
        }

        private HitStopCachedState hitStopCachedState;

        private Vector3 direction;

        /// <summary>
        /// targetDistance is refreshed on ticks where Curve is active and a target exists.
        /// startDistance keeps the first such reading, with zero meaning not yet set, and decides
        /// whether the approach slowdown applies.
        /// </summary>
        public float targetDistance;
        private float startDistance;

        /// <summary>
        /// Base forward push per second of root motion: 32 in recovery with a locked target, 12
        /// otherwise.
        /// </summary>
        private float selfForceMagnitude
        {
            get { return inRecovery && lockedTarget ? 32f : 12f; }
        }

        public GameObject hitEffectPrefab
        {
            get { return inRecovery ? Prefabs.recoveryHitEffect : Prefabs.hitEffect; }
        }

        private GameObject trail1;
        private GameObject trail2;

        /// <summary>
        /// Maps moveSpeedStat from 0..maxSpeedScaling onto 1..maxSpeedMult. For example, with
        /// maxSpeedScaling 14 and maxSpeedMult 2, a speed of 7 gives 1.5. Without a behaviour the
        /// scale is 1.
        /// </summary>
        private float speedScale
        {
            get { return behaviour ? Util.Remap(moveSpeedStat, 0f, behaviour.maxSpeedScaling, 1f, behaviour.maxSpeedMult) : 1f; }
        }

        /// <summary>
        /// FireMeleeOverlap adds struck hurtboxes to this list, and it is never cleared within the
        /// state. In recovery, every tick therefore hops all victims hit so far in this swing.
        /// </summary>
        private List<HurtBox> hitResults;

        public override void OnEnter()
        {
            base.OnEnter();

            hitResults = new List<HurtBox>();

            // Recovery swings move to the fakeActor layer and rebuild the motor's collidable
            // layers so the change takes effect, then force the motor off the ground.
            if (inRecovery)
            {
                gameObject.layer = LayerIndex.fakeActor.intVal;
                characterMotor.Motor.RebuildCollidableLayers();
                characterMotor.Motor.ForceUnground();
            }

            // Outside recovery, the default layer is restored if an earlier state left it changed;
            // the same check repeats in FixedUpdate and OnExit.
            if (!inRecovery && gameObject.layer != LayerIndex.defaultLayer.intVal)
            {
                gameObject.layer = LayerIndex.defaultLayer.intVal;
                characterMotor.Motor.RebuildCollidableLayers();
            }

            trail1 = childLocator.FindChild("trail1").gameObject;
            trail2 = childLocator.FindChild("trail2").gameObject;

            stopwatch = 0f;
            // The finisher lasts 0.7x GroundLight's finisher duration, other steps 1.25x its combo
            // duration. Both are divided by attack speed, so attack speed 2 halves them.
            attackDuration = comboFinisher ? GroundLight.baseFinisherAttackDuration * 0.7f / attackSpeedStat : GroundLight.baseComboAttackDuration * 1.25f / attackSpeedStat;
            earlyExitDuration = GroundLight.baseEarlyExitDuration / attackSpeedStat;

            int animNumber = comboState;

            // Recovery plays the animation one step ahead, so step 1 uses Slash2 and the finisher
            // uses Slash4; airborne bodies use the -Air variant.
            if (inRecovery)
            {
                ++animNumber;
            }

            string animString = "Slash" + animNumber;
            PlayCrossfade("FullBody, Override", isGrounded ? animString : animString + "-Air", "M1", attackDuration, 0.05f);

            overlapAttack = InitMeleeOverlap(comboFinisher ? comboFinisherDamageCoefficient : comboDamageCoefficient, hitEffectPrefab, GetModelTransform(), comboFinisher ? "FinisherSlash" : "Slash");
            // Recovery hits bypass one-shot protection, while normal hits cripple instead.
            overlapAttack.damageType = inRecovery ? DamageType.BypassOneShotProtection : DamageType.CrippleOnHit;

            SmallHop(characterMotor, 0f);

            // RangeInt excludes its upper bound, so the voice line plays on 61 of 100 rolls in
            // recovery and 41 otherwise; shadow skins never voice it.
            if (RoR2Application.rng.RangeInt(0, 100) <= (inRecovery ? 60 : 40) && !shadow)
            {
                AkSoundEngine.PostEvent(riku ? Sounds.Play_Riku_VO_Attack : jp_VO ? Sounds.Play_Sora_VO_JP_Attack : Sounds.Play_Sora_VO_EN_Attack, gameObject);
            }

            // In recovery the direction is fixed once on entry, toward the target; FixedUpdate
            // steers along it without refreshing it.
            if (inRecovery && target)
            {
                direction = (target.transform.position - characterBody.corePosition).normalized;
            }
        }

        public override void OnExit()
        {
            if (!inRecovery && gameObject.layer != LayerIndex.defaultLayer.intVal)
            {
                gameObject.layer = LayerIndex.defaultLayer.intVal;
                characterMotor.Motor.RebuildCollidableLayers();
            }

            trail1.SetActive(false);
            trail2.SetActive(false);

            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!inRecovery && gameObject.layer != LayerIndex.defaultLayer.intVal)
            {
                gameObject.layer = LayerIndex.defaultLayer.intVal;
                characterMotor.Motor.RebuildCollidableLayers();
            }

            hitPauseTimer -= Time.fixedDeltaTime;

            if (isAuthority)
            {
                // Recovery adds an upward component twice the forward force, so victims are
                // knocked up as well as back.
                overlapAttack.forceVector = inRecovery ? characterDirection.forward * forceMagnitude + (Vector3.up * forceMagnitude * 2) : characterDirection.forward * forceMagnitude;

                // Steering and cancelling only happen while Curve is above zero, that is, inside
                // the animation's active window.
                if (animator.GetFloat("Curve") > 0f)
                {
                    // Cancelling into secondary, utility or special needs canExecute, which
                    // Secondary clears while its throw runs.
                    if (behaviour.canExecute && (inputBank.skill2.down && skillLocator.secondary.IsReady() || (inputBank.skill3.down && skillLocator.utility.IsReady()) || (inputBank.skill4.down && skillLocator.special.IsReady())))
                    {
                        outer.SetNextStateToMain();
                        return;
                    }

                    if (!inRecovery)
                    {
                        direction = characterDirection.forward;
                        
                        if (target)
                        {
                            targetDistance = Vector3.Distance(target.transform.position, characterBody.corePosition);
                            if (startDistance == 0)
                            {
                                startDistance = targetDistance;
                            }
                        }

                        // The body turns toward the target when one is locked, or when the
                        // automatic target is within minCloseDistance. Only the flattened XZ
                        // direction is used, so a target straight above or below leaves the move
                        // vector unchanged.
                        if (lockedTarget || (target && Vector3.Distance(target.transform.position, characterBody.corePosition) <= behaviour.minCloseDistance))
                        {
                            direction = (target.transform.position - characterBody.corePosition).normalized;

                            Vector3 lookDir = direction;
                            Vector2 lookDir2d = Util.Vector3XZToVector2XY(lookDir);

                            if (lookDir2d != Vector2.zero)
                            {
                                lookDir2d.Normalize();
                                Vector3 moveDir = new Vector3(lookDir2d.x, 0, lookDir2d.y).normalized;
                                characterDirection.moveVector = moveDir;
                            }
                        }
                    }
                    else
                    {
                        Vector3 lookDir = direction;
                        Vector2 lookDir2d = Util.Vector3XZToVector2XY(lookDir);

                        if (lookDir2d != Vector2.zero)
                        {
                            lookDir2d.Normalize();
                            Vector3 moveDir = new Vector3(lookDir2d.x, 0, lookDir2d.y).normalized;
                            characterDirection.moveVector = moveDir;
                        }
                    }
                }
                
                // The overlap reports whether anything was struck on this tick.
                bool hitThisTick = overlapAttack.FireMeleeOverlap(animator, "Curve", hitResults);

                if (inRecovery)
                {
                    foreach (var t in hitResults)
                    {
                        if (t.healthComponent)
                        {
                            // Each living victim with a motor gets a small hop, which keeps
                            // recovery combos juggling them.
                            if (t.healthComponent.alive && t.healthComponent.body && t.healthComponent.body.characterMotor)
                            {
                                SmallHop(t.healthComponent.body.characterMotor, 0f);
                            }
                        }
                    }
                }

                // hasHit stays true for the rest of the swing once any tick hits. It gates combo
                // buffering, the air hop and the approach slowdown.
                hasHit |= hitThisTick;

                if (hitThisTick)
                {
                    // A pause starts only when none is running: motor and animator state are
                    // cached and the timer is set to hitPauseDuration divided by attack speed.
                    // Later hits during the pause don't extend it.
                    if (!isInHitPause)
                    {
                        hitStopCachedState = CreateHitStopCachedState(characterMotor, animator, "M1");
                        hitPauseTimer = hitPauseDuration / attackSpeedStat;
                        isInHitPause = true;
                    }
                }

                if (trail1 && trail2)
                {
                    // Trails switch on once Curve passes 0.09 and stay on until OnExit hides them.
                    bool active = animator.GetFloat("Curve") > 0.09f;

                    if (active)
                    {
                        trail1.SetActive(true);
                        trail2.SetActive(true);
                    }
                }
                
                if (hitPauseTimer <= 0f && isInHitPause)
                {
                    // When the timer runs out, the cached state is handed back to the motor and
                    // animator and the pause ends.
                    ConsumeHitStopCachedState(hitStopCachedState, characterMotor, animator);
                    isInHitPause = false;
                }

                if (hasHit)
                {
                    // After a hit in the air, every tick gets a small hop to keep the body aloft,
                    // except on the finisher.
                    if (!characterMotor.isGrounded && !comboFinisher)
                    {
                        SmallHop(characterMotor, 0f);
                    }
                }
            }

            // This block runs on every copy, not only the authority, so swing sound and root
            // motion happen locally everywhere.
            if (!isInHitPause && animator.GetFloat("Curve") > 0.08f)
            {
                if (!hasSwung)
                {
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Swing, gameObject);

                    hasSwung = true;
                }

                float remap = 1f;

                // After hitting a target that started at least minMeleeDistance away, the push
                // shrinks as the body closes in: remap is 1 - targetDistance / minMeleeDistance.
                // For example, half that distance gives 0.5 and the full distance gives 0.
                if (target && hasHit && startDistance >= behaviour.minMeleeDistance)
                {
                    remap = Util.Remap(targetDistance / behaviour.minMeleeDistance, 0f, 1f, 1f, 0f);
                }

                Vector3 motion = Vector3.zero;

                // In recovery with a locked target, once a hit has landed and the target is within
                // half of minMeleeDistance, the push is the bare selfForceMagnitude. Otherwise it
                // is scaled by selfForceMult, remap and speedScale.
                if (inRecovery && lockedTarget)
                {
                    motion = hasHit && target && targetDistance < behaviour.minMeleeDistance / 2f ? direction * selfForceMagnitude * Time.fixedDeltaTime : direction * selfForceMagnitude * behaviour.selfForceMult * remap * speedScale * Time.fixedDeltaTime;
                }
                else
                {
                    // Here the push is the bare selfForceMagnitude before any hit and is scaled by
                    // selfForceMult and remap after one, with speedScale clamped to 1..2. For
                    // example, before a hit at speedScale 1.5: 12 * 1.5 * 0.02 = 0.36 units per
                    // tick.
                    motion = direction * (hasHit ? selfForceMagnitude * behaviour.selfForceMult * remap : selfForceMagnitude) * Mathf.Clamp(speedScale, 1, 2) * Time.fixedDeltaTime;
                }

                characterMotor.rootMotion += motion;
            }

            // During hit pause the swing clock stops, and velocity and the M1 playback value are
            // held at zero, so each pause lengthens the state.
            if (!isInHitPause)
            {
                stopwatch += Time.fixedDeltaTime;
            }
            else
            {
                characterMotor.velocity = Vector3.zero;
                animator.SetFloat("M1", 0f);
            }

            // From attackDuration - earlyExitDuration onward, holding primary after a hit chains
            // the next step; otherwise the state ends at attackDuration. A finisher outside
            // recovery never chains, while a recovery finisher chains back to step 1.
            if (isAuthority && stopwatch >= attackDuration - earlyExitDuration)
            {
                bool buffered = hasHit && inputBank.skill1.down;

                if (comboFinisher && !inRecovery)
                {
                    buffered = false;
                }

                if (buffered)
                {
                    SetState();
                }
                else if (stopwatch >= attackDuration)
                {
                    outer.SetNextStateToMain();
                    return;
                }
            }
        }

        /// <summary>
        /// Virtual so a derived state can queue a different follow-up; comboFinisher wraps step 3
        /// back to 1.
        /// </summary>
        public virtual void SetState()
        {
            Primary nextState = new Primary();
            nextState.comboState = comboFinisher ? 1 : comboState + 1;
            outer.SetNextState(nextState);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Only comboState is added, as one byte; OnDeserialize reads it back in the same order
            // after the base data.
            writer.Write((byte)comboState);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            comboState = reader.ReadByte();
        }
    }
}

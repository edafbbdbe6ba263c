/*
 * Casts Thunder: given a lock-on target and mana, it calls one or three LightningStrikeOrbs onto
 * that target and can chain into the next combo step. OnEnter sets duration, up to three strike
 * times and a per-strike damage coefficient by form, combo step and grounding. FixedUpdate fires
 * each due strike once through Strike, offers Fire, Blizzard or Thunder follow-ups near the end,
 * and limits movement until returning to main. Without a target, authority or mana, the cast ends
 * on its first tick.
 */
using Sora;
using RoR2;
using RoR2.Orbs;
using UnityEngine.Networking;
using UnityEngine;

namespace EntityStates.SoraStates
{
    public class Thunder : BaseSkillState
    {
        ManaHandler manaHandler;
        /// <summary>
        /// One flag per strike timer, so each strike fires at most once.
        /// </summary>
        private bool hasShot = false;
        private bool hasShot2 = false;
        private bool hasShot3 = false;
        private float duration;
        private float earlyExitDuration = 0.1f;
        /// <summary>
        /// 15 s acts as never, since every cast ends by 1.3 s. Only WisdomForm's grounded finisher
        /// and MasterForm set the second and third timers; elsewhere those strikes never happen.
        /// </summary>
        private float shootDelay = 15f;
        private float shootDelay2 = 15f;
        private float shootDelay3 = 15f;
        public static float cost = 15f;
        /// <summary>
        /// Applied to each strike separately, so three strikes deal three times this.
        /// </summary>
        float coreDamageCoefficient;
        /// <summary>
        /// Captured once at entry; every strike of the cast targets this HurtBox.
        /// </summary>
        HurtBox lockOn;
        public enum ComboState
        {
            Combo1,
            Combo2,
            Combo3,
        }
        bool grounded;
        public ComboState comboState;

        public override void OnEnter()
        {
            base.OnEnter();
            manaHandler = GetComponent<ManaHandler>();
            grounded = characterMotor.isGrounded;
            lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();
            // A cast needs both a target and authority. Other instances, or a cast with nothing
            // locked on, take the last else, which spends no mana and ends on the first tick.
            if (lockOn && isAuthority)
            {
                if (manaHandler.manaState == true)
                {
                    manaHandler.SpendMana(cost);
                    switch (manaHandler.currentForm)
                    {
                        case ManaHandler.Formchange.BaseForm:
                            switch (comboState)
                            {
                                default:
                                    if (grounded == true)
                                    {
                                        duration = 1f;
                                        PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        // A delay of 0 strikes on the very first FixedUpdate.
                                        shootDelay = 0f;
                                        coreDamageCoefficient = 5f;
                                        // Only grounded BaseForm casts get the speed buff, for 1 -
                                        // 0.1 = 0.9 s.
                                        characterBody.AddTimedBuff(BuffIndex.CloakSpeed, duration - earlyExitDuration);
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        coreDamageCoefficient = 5f;
                                    }
                                    break;
                                // Finisher strikes for 8x instead of 5x, with its own sound and a
                                // 0.2 s delay.
                                case ComboState.Combo3:
                                    if (grounded == true)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
                                        AkSoundEngine.PostEvent(1338056288, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        coreDamageCoefficient = 8f;
                                        characterBody.AddTimedBuff(BuffIndex.CloakSpeed, duration - earlyExitDuration);
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
                                        AkSoundEngine.PostEvent(1338056288, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        coreDamageCoefficient = 8f;
                                    }
                                    break;
                            }
                            break;

                        // Same coefficients and timings as BaseForm for the first two steps, with
                        // a body attack animation layered on and no speed buff.
                        case ManaHandler.Formchange.WisdomForm:
                            switch (comboState)
                            {
                                default:
                                    if (grounded == true)
                                    {
                                        duration = 1f;
                                        PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
                                        PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0f;
                                        coreDamageCoefficient = 5f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
                                        PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        coreDamageCoefficient = 5f;
                                    }
                                    break;
                                // Grounded finisher strikes three times at 0.2, 0.35 and 0.5 s for
                                // 5x each, 15x in total, against a single 8x strike in the air.
                                case ComboState.Combo3:
                                    if (grounded == true)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
                                        PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(1338056288, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        shootDelay2 = 0.35f;
                                        shootDelay3 = 0.50f;
                                        coreDamageCoefficient = 5f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
                                        PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(1338056288, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        coreDamageCoefficient = 8f;
                                    }
                                    break;
                            }
                            break;
                        // Ignores grounding and combo step: three 5x strikes over 1.3 s. Resetting
                        // to Combo1 keeps chaining open, starting the follow-up at Combo2.
                        case ManaHandler.Formchange.MasterForm:
                            duration = 1.3f;
                            PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
                            AkSoundEngine.PostEvent(1338056288, characterBody.gameObject);
                            shootDelay = 0.2f;
                            shootDelay2 = 0.35f;
                            shootDelay3 = 0.50f;
                            coreDamageCoefficient = 5f;
                            comboState = ComboState.Combo1;
                            break;

                    }
                }
                else
                {
                    duration = 0;
                    shootDelay = 15f;
                    coreDamageCoefficient = 0f;
                }
            } else
            {
                duration = 0;
                shootDelay = 15f;
                coreDamageCoefficient = 0f;
            }
        }
        /// <summary>
        /// Queues one orb at lockOn through OrbManager. Damage is characterBody.damage times the
        /// coefficient, e.g. 5 × 12 = 60, with crit rolled per strike and proc coefficient 1.
        /// </summary>
        public void Strike(float damageCoefficient)
        {
            OrbManager instance = OrbManager.instance;
            LightningStrikeOrb lightningStrikeOrb = new LightningStrikeOrb();
            lightningStrikeOrb.attacker = gameObject;
            lightningStrikeOrb.damageColorIndex = DamageColorIndex.Default;
            lightningStrikeOrb.damageValue = characterBody.damage * damageCoefficient;
            lightningStrikeOrb.isCrit = Util.CheckRoll(characterBody.crit, characterBody.master);
            lightningStrikeOrb.procChainMask = default(ProcChainMask);
            lightningStrikeOrb.procCoefficient = 1;
            lightningStrikeOrb.target = lockOn;
            instance.AddOrb(lightningStrikeOrb);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Strike checks have no authority test; on other instances shootDelay keeps 15 s and
            // duration 0 ends the state first.
            if (fixedAge >= shootDelay && !hasShot)
            {
                Strike(coreDamageCoefficient);
                hasShot = true;
            }
            // Timers are checked independently, so a tick passing several delays fires several
            // strikes at once.
            if (fixedAge >= shootDelay2 && !hasShot2)
            {
                Strike(coreDamageCoefficient);
                hasShot2 = true;
            }
            if (fixedAge >= shootDelay3 && !hasShot3)
            {
                Strike(coreDamageCoefficient);
                hasShot3 = true;
            }
            // The window opens 0.1 s before duration, after the last strike time in every branch.
            // Primary beats secondary beats utility, and a Combo3 cast cannot chain.
            if (isAuthority && fixedAge >= duration - earlyExitDuration)
            {
                if (inputBank.skill1.down && !(comboState == ComboState.Combo3))
                {
                    Fire fire = new Fire();
                    fire.comboState = (Fire.ComboState)((int)comboState + 1);
                    outer.SetNextState(fire);
                    return;
                }
                else if (inputBank.skill2.down && !(comboState == ComboState.Combo3))
                {
                    Blizzard blizzard = new Blizzard();
                    // The step carries over by number. This only works while all three ComboState
                    // enums keep the same member order.
                    blizzard.comboState = (Blizzard.ComboState)((int)comboState + 1);
                    outer.SetNextState(blizzard);
                    return;
                }
                else if (inputBank.skill3.down && !(comboState == ComboState.Combo3))
                {
                    Thunder thunder = new Thunder();
                    thunder.comboState = (Thunder.ComboState)((int)comboState + 1);
                    outer.SetNextState(thunder);
                    return;
                }
            }
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
            else
            {
                // Vertical speed is zeroed and horizontal speed clamped to 3 while the cast runs.
                characterMotor.velocity.y = 0;
                characterMotor.velocity.x = Mathf.Clamp(characterMotor.velocity.x, -3f, 3f);
                characterMotor.velocity.z = Mathf.Clamp(characterMotor.velocity.z, -3f, 3f);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

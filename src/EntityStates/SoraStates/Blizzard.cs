/*
 * Casts a mana-costing Blizzard spell that fires one projectile and can chain into the next step
 * of a three-step combo. OnEnter reads the lock-on target, grounding, combo step and the
 * ManaHandler's current form, spends mana, and picks duration, shot time and damage. FixedUpdate
 * then pins vertical speed, updates aim, fires once at shootDelay, and near the end hands off to
 * Fire, Blizzard or Thunder with the step raised by one if a skill key is held. Setup, firing and
 * chaining run only on the authority.
 */
using Sora;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;


namespace EntityStates.SoraStates
{
    public class Blizzard : BaseSkillState
    {
        ManaHandler manaHandler;
        /// <summary>
        /// Overwritten in OnEnter on the authority: 6 for the first two steps, 9 for the finisher
        /// and in MasterForm, 0 when mana is short.
        /// </summary>
        public float damageCoefficient;
        public float shootDelay;
        /// <summary>
        /// Closing window before duration ends in which a held skill key chains onward; the
        /// grounded CloakSpeed buff lasts duration minus this, so it ends as the window opens.
        /// </summary>
        public float earlyExitDuration = 0.1f;
        /// <summary>
        /// Spent once per cast, and only when manaState is true at entry.
        /// </summary>
        public static float cost = 12f;
        float duration;
        HurtBox lockOn;
        private bool hasShot = false;
        Vector3 aimDirection;
        /// <summary>
        /// Combo1 and Combo2 share the default branches in OnEnter; Combo3 selects the finisher
        /// timings and blocks further chaining.
        /// </summary>
        public enum ComboState
        {
            Combo1,
            Combo2,
            Combo3,
        }
        bool grounded;
        public ComboState comboState;
        bool HasLockOn;

        public override void OnEnter()
        {
            base.OnEnter();
            hasShot = false;
            // Taken once at entry, so aim follows this target for the whole cast and never
            // switches to a new one.
            lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();
            manaHandler = GetComponent<ManaHandler>();
            grounded = characterMotor.isGrounded;
            // On other instances duration stays 0, so FixedUpdate returns the machine to main on
            // its first tick.
            if (isAuthority)
            {
                if (lockOn)
                {
                    HasLockOn = true;
                } else if (!lockOn)
                {
                    HasLockOn = false;
                }
                // Without mana the else branch sets values that end the state on its first tick
                // with no shot.
                if (manaHandler.manaState == true)
                {
                    manaHandler.SpendMana(cost);
                    switch (manaHandler.currentForm)
                    {
                        case ManaHandler.Formchange.BaseForm:
                            switch (comboState)
                            {
                                // Combo1 and Combo2 land here; grounded casts are quicker (0.8 s,
                                // shot at 0.3 s) than airborne ones (1.3 s, shot at 0.6 s).
                                default:
                                    if (grounded == true)
                                    {
                                        duration = 0.8f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        // Only grounded BaseForm casts get the speed buff, here
                                        // for 0.8 - 0.1 = 0.7 s.
                                        characterBody.AddTimedBuff(BuffIndex.CloakSpeed, duration - earlyExitDuration);
                                        shootDelay = 0.3f;
                                        damageCoefficient = 6f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0.6f;
                                        damageCoefficient = 6f;
                                    }
                                    break;
                                case ComboState.Combo3:
                                    if (grounded == true)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardFinish", "Blizzard.playbackRate", duration);
                                        AkSoundEngine.PostEvent(2590706540, characterBody.gameObject);
                                        characterBody.AddTimedBuff(BuffIndex.CloakSpeed, duration - earlyExitDuration);
                                        shootDelay = 0.6f;
                                        damageCoefficient = 9f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
                                        AkSoundEngine.PostEvent(2590706540, characterBody.gameObject);
                                        shootDelay = 0.4f;
                                        damageCoefficient = 9f;
                                    }
                                    break;
                            }
                            break;

                        // Same damage as BaseForm, but each shot comes sooner and a body attack
                        // animation is layered over the spell; no speed buff in this form.
                        case ManaHandler.Formchange.WisdomForm:
                            switch (comboState)
                            {
                                default:
                                    if (grounded == true)
                                    {
                                        duration = 0.8f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
                                        PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0.15f;
                                        damageCoefficient = 6f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
                                        PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(4078968427, characterBody.gameObject);
                                        shootDelay = 0.4f;
                                        damageCoefficient = 6f;
                                    }
                                    break;
                                case ComboState.Combo3:
                                    if (grounded == true)
                                    {
                                        duration = 1.5f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardFinish", "Blizzard.playbackRate", duration);
                                        PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(2590706540, characterBody.gameObject);
                                        shootDelay = 0.35f;
                                        damageCoefficient = 9f;
                                    }
                                    else if (grounded == false)
                                    {
                                        duration = 1.3f;
                                        PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
                                        PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
                                        AkSoundEngine.PostEvent(2590706540, characterBody.gameObject);
                                        shootDelay = 0.2f;
                                        damageCoefficient = 9f;
                                    }
                                    break;
                            }
                            break;
                        // Ignores grounding and combo step: one 1.3 s cast shot at 0.2 s for 9x.
                        // Resetting to Combo1 means the chain check always allows a follow-up,
                        // which then starts at Combo2.
                        case ManaHandler.Formchange.MasterForm:
                            duration = 1.3f;
                            PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
                            AkSoundEngine.PostEvent(2590706540, characterBody.gameObject);
                            shootDelay = 0.2f;
                            damageCoefficient = 9f;
                            comboState = ComboState.Combo1;
                            break;

                    }
                }
                else
                {
                    // Duration 0 ends the state on the first tick, long before the 15 s
                    // shootDelay, so nothing fires and no damage is set.
                    duration = 0;
                    shootDelay = 15;
                    damageCoefficient = 0;
                }
            }
        }
        /// <summary>
        /// Damage is damageCoefficient times damageStat, so 6 with a damage stat of 12 gives 72;
        /// crit is rolled per shot from critStat.
        /// </summary>
        public void Shoot()
        {
            hasShot = true;
            ProjectileManager.instance.FireProjectile(Sora.Sora.BlizzardProjectile, transform.position, Util.QuaternionSafeLookRotation(aimDirection), gameObject, damageCoefficient * damageStat, 0f, Util.CheckRoll(critStat, characterBody.master), DamageColorIndex.Default, null, -1f);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Zeroing vertical speed and clamping horizontal speed to 1 each tick holds the caster
            // nearly still, in the air as on the ground.
            characterMotor.velocity.y = 0;
            characterMotor.velocity.x = Mathf.Clamp(characterMotor.velocity.x, -1f, 1f);
            characterMotor.velocity.z = Mathf.Clamp(characterMotor.velocity.z, -1f, 1f);
            // Only the authority sets shootDelay, so only it shoots. aimDirection is filled in the
            // duration branch below, so the first-frame aim depends on the previous tick.
            if (isAuthority && fixedAge >= shootDelay && !hasShot)
            {
                Shoot();
            }
            // The window opens at duration minus earlyExitDuration, e.g. 0.7 s of a 0.8 s cast.
            // Every OnEnter branch sets shootDelay below that point, so the shot has fired before
            // a follow-up can start.
            if (isAuthority && fixedAge >= duration - earlyExitDuration)
            {
                // Primary beats secondary beats utility when several are held; Combo1 (0) leads to
                // Combo2 (1), and a Combo3 cast cannot chain.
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
                    // The step carries over by number, which works because the ComboState enums
                    // declare the same three members in the same order.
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
            // Past duration the machine returns to main; otherwise aim is refreshed for the next
            // tick.
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            } else
            {
                if (lockOn && HasLockOn)
                {
                    aimDirection = (lockOn.transform.position - transform.position);
                    // Height difference is capped at ±5, so a target 12 units up is aimed at as if
                    // 5 units up; the same vector turns the character through moveVector.
                    aimDirection.y = Mathf.Clamp(aimDirection.y, -5, 5);
                    characterDirection.moveVector = aimDirection;
                } else
                {
                    aimDirection = characterDirection.forward;
                }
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

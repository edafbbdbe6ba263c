/*
 * Runs one swing of a form-dependent combo as an entity state. OnEnter reads the current form from
 * Sora.ManaHandler, the combo step from comboState and the grounded flag, then loads a timing
 * table for the move: duration, a dash window, up to seven hit spheres, an optional particle and a
 * delayed voice event. FixedUpdate plays that table against fixedAge, firing each sphere once
 * through SphereAttack, or in Wisdom form firing homing orbs through FireOrbArrow, while it also
 * steers and moves the body. On the authority, once the move is within earlyExitDuration of its
 * end, a held primary chains into a new AttackCommand with the next step, a held secondary in
 * Valour form jumps to Combo4, and otherwise the machine returns to main. OnExit writes whether
 * the move connected back to AerialDodgeHandler.canAttack, which the next entry checks before
 * swinging at all.
 */
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;

namespace EntityStates.SoraStates
{

    /// <summary>
    /// Each instance lives for one swing; combo progress is carried only by comboState, which the
    /// outgoing state sets on the new instance before handing it to the state machine.
    /// </summary>
    public class AttackCommand : BaseSkillState
    {
        /// <summary>
        /// Dash window in seconds of fixedAge, plus the speed coefficients lerped across it. Every
        /// MoveSetup call here passes equal start and end coefficients, so each dash runs at a
        /// constant speed.
        /// </summary>
        public float MoveStartTime = 0f;
        public float MoveStopTime = 0f;
        public float initialSpeedCoefficient = 0f;
        public float finalSpeedCoefficient = 0f;
        /// <summary>
        /// Dash speed, rebuilt each tick by RecalculateMoveSpeed as 10 times the lerped
        /// coefficient.
        /// </summary>
        private float MoveSpeed = 0f;

        /// <summary>
        /// Set only by the Base grounded finisher; it makes the spawned particle spin around the
        /// body instead of facing forward.
        /// </summary>
        private bool isExplosion = false;

        /// <summary>
        /// Seconds before delayVoice is posted. The 15 s default outlasts every duration set here
        /// (the longest is 5 s), and the check only runs while fixedAge is within duration, so only
        /// the Base aerial finisher, which sets 1.2 s, ever speaks.
        /// </summary>
        private float voiceDelay = 15f;
        private uint delayVoice = 0;
        private bool hasSpoken = false;

        public static string comboAttackSoundString; //Normal hit sfx
        public static string finisherAttackSoundString; //Finisher hit sfx
        /// <summary>
        /// Attack speed stat captured at entry. SphereAttack multiplies damage by it, so higher
        /// attack speed raises melee hit damage rather than shortening the move.
        /// </summary>
        private float ASCM;

        /// <summary>
        /// Particle plan set by EffectSetup: the prefab, the fixedAge at which it spawns, and its
        /// lifetime. The defaults (no prefab, 15 s) leave moves that never call EffectSetup with no
        /// particle.
        /// </summary>
        private GameObject ParticleEffect = null;
        private float ParticleSpawnTimer = 15f;
        private float ParticleDuration = 0f;

        /// <summary>
        /// Marks the last step of a chain. FixedUpdate refuses to chain out of a finisher, and in
        /// Wisdom form the flag switches from three shots to the nine-shot volley.
        /// </summary>
        private bool isFinisher = false;


        //Consistent across forms
        public static GameObject comboHitEffectPrefab; //Normal hit particle
        public static GameObject finisherHitEffectPrefab; //Finisher hit particle
        public static GameObject comboSwingEffectPrefab; //Normal swing particle
        public static GameObject finisherSwingEffectPrefab; //Finisher swing particle


        private float stopwatch;
        /// <summary>
        /// Length of the current move in seconds, set per branch. It bounds sphere and orb firing
        /// and, minus earlyExitDuration, opens the chaining window.
        /// </summary>
        private float duration;
        private float earlyExitDuration;

        private Animator animator;
        /// <summary>
        /// Whether this move counts as connected. Most branches set it true on entry; the aerial
        /// Base and Valour openers leave it false until a sphere lands, and Wisdom air shots set it
        /// false with nothing to set it back. It gates chaining and is written to canAttack on
        /// exit.
        /// </summary>
        private bool hasHit;
        /// <summary>
        /// True only when AerialDodgeHandler allowed the swing. Without it nothing is played,
        /// Wisdom orbs stay silent, and OnExit leaves canAttack untouched.
        /// </summary>
        private bool hasSwung = false;

        /// <summary>
        /// Which step of the chain this instance plays. It is set by the previous instance before
        /// entry and sent over the network in OnSerialize, so each copy of the state picks the same
        /// branch.
        /// </summary>
        public ComboState comboState;
        /// <summary>
        /// Animator isGrounded flag read once at entry. A move that starts in the air keeps its
        /// aerial table and air movement rules even after landing.
        /// </summary>
        private bool grounded;

        /// <summary>
        /// One-shot flags for sphere slots 1 to 7. Wisdom's normal attack reuses fired1 to fired3
        /// for its three orb shots; a new instance starts with all of them false.
        /// </summary>
        private bool fired1 = false;
        private bool fired2 = false;
        private bool fired3 = false;
        private bool fired4 = false;
        private bool fired5 = false;
        private bool fired6 = false;
        private bool fired7 = false;

        /// <summary>
        /// Slot 1 of seven hit-sphere slots, each with the same five fields: the fixedAge it fires
        /// at, the sphere radius, the forward offset of its centre, the damage coefficient and the
        /// proc coefficient. All five are written by the matching SphereSetup method.
        /// </summary>
        private float timer1;
        private float radius1;
        private float distance1;
        private float damageCoefficient1;
        private float procCoefficient1;

        private float timer2;
        private float radius2;
        private float distance2;
        private float damageCoefficient2;
        private float procCoefficient2;

        private float timer3;
        private float radius3;
        private float distance3;
        private float damageCoefficient3;
        private float procCoefficient3;

        private float timer4;
        private float radius4;
        private float distance4;
        private float damageCoefficient4;
        private float procCoefficient4;

        private float timer5;
        private float radius5;
        private float distance5;
        private float damageCoefficient5;
        private float procCoefficient5;

        private float timer6;
        private float radius6;
        private float distance6;
        private float damageCoefficient6;
        private float procCoefficient6;

        private float timer7;
        private float radius7;
        private float distance7;
        private float damageCoefficient7;
        private float procCoefficient7;

        //Magic
        private float shot1 = 0.1f;
        private float shot2 = 0.25f;
        private float shot3 = 0.4f;
        private float shot4 = 0.55f;
        private float shot5 = 0.7f;
        private float shot6 = 1f;
        private float shot7 = 1.1f;
        private float shot8 = 1.2f;
        private float shot9 = 1.5f;

        /// <summary>
        /// Flags for the nine shots of the Wisdom finisher, whose times are shot1 to shot9 above;
        /// each flag makes its shot fire once.
        /// </summary>
        private bool firedShot1 = false;
        private bool firedShot2 = false;
        private bool firedShot3 = false;
        private bool firedShot4 = false;
        private bool firedShot5 = false;
        private bool firedShot6 = false;
        private bool firedShot7 = false;
        private bool firedShot8 = false;
        private bool firedShot9 = false;


        /// <summary>
        /// Target chosen at entry from AttackLockOn, or from MagicLockOn in Wisdom form. While it
        /// is set, FixedUpdate turns the body and the dash toward it each tick.
        /// </summary>
        private bool HasLockOn = false;
        private HurtBox lockOn;
        /// <summary>
        /// Direction used for the dash, recomputed each tick: toward lockOn when there is one,
        /// otherwise the body's current facing.
        /// </summary>
        private Vector3 forwardDirection;
        private Vector3 initialRotation;

        /// <summary>
        /// Live instance of ParticleEffect, created once the spawn time is reached and then moved
        /// with the body each tick.
        /// </summary>
        private GameObject CurrentParticle;


        /// <summary>
        /// Seconds before the end of a move at which the next input may take over. It is also
        /// trimmed off the Immune and Cloak buff times, so those buffs end as the chaining window
        /// opens.
        /// </summary>
        public static float baseEarlyExitDuration = 0.2f;
        public static float forceMagnitude = 1f;

        /// <summary>
        /// GravSphere instance of the Master finisher, kept above the body each tick until its 4 s
        /// destroy timer ends it.
        /// </summary>
        private GameObject disasterMagnet;
        private Sora.ManaHandler.Formchange currentFormchange;

        /// <summary>
        /// Chain steps. A value that matches no member, such as Combo4 + 1, falls to the default
        /// branch of each form's switch, which plays that form's first step.
        /// </summary>
        public enum ComboState
        {
            Combo1,
            Combo2,
            Combo3,
            Combo4
        }

        /// <summary>
        /// Other states must request at least PrioritySkill to interrupt, so plain Skill-priority
        /// actions wait for the swing to finish.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Writes the combo step as one byte after the base payload; OnDeserialize must read it
        /// back in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write((byte)comboState);
        }

        /// <summary>
        /// Reads back the byte written by OnSerialize, in the same position after the base data.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            comboState = (ComboState)reader.ReadByte();
        }

        /// <summary>
        /// Builds the move's plan. The order matters: slots 1 to 6 are first parked at 15 s and
        /// lock-on is read before the form switch, then each branch overwrites only the slots it
        /// uses.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            stopwatch = 0f;
            isFinisher = false;
            MoveSetup(0, 0, 0, 0);
            // Example: an attackSpeedStat of 1.5 gives an ASCM of 1.5, so a sphere with a 2.5
            // coefficient deals 3.75 times damageStat.
            ASCM = 1f * attackSpeedStat;
            earlyExitDuration = baseEarlyExitDuration;
            animator = GetModelAnimator();
            grounded = animator.GetBool("isGrounded");
            hasHit = false;
            // Fallback length for when no branch runs, as when canAttack is false. Such a state
            // returns to main at 1.0 s, because hasHit stays false and blocks chaining.
            duration = 1f;
            isExplosion = false;

            // Lock-on from AttackLockOn; with no target, the current facing is stored instead.
            // Wisdom form repeats this further down with MagicLockOn, replacing this result.
            lockOn = GetComponent<AttackLockOn>().GetTrackingTarget();
            if (lockOn)
            {
                HasLockOn = true;
            }
            else
            {
                HasLockOn = false;
                initialRotation = base.characterDirection.forward;
            }

            // Form is read once, so switching form mid-move does not change the running table.
            currentFormchange = GetComponent<Sora.ManaHandler>().currentForm;

            //Set up Six Spheres at 1.0fSpeed

            //Grounded 1
            SphereSetup1(1f, 0f, 1.0f, 1.0f, 15);

            //Grounded 2
            SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);

            //Grounded 3
            SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);

            //Grounded 4
            SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);

            //Grounded 5
            SphereSetup5(1f, 0f, 1.0f, 1.0f, 15);

            //Grounded 6
            SphereSetup6(1f, 0f, 1.0f, 1.0f, 15);

            // The whole move, including animation and sound, is skipped unless AerialDodgeHandler
            // allows attacking. Slots 1 to 6 are already parked at 15 s by this point, so a
            // skipped move lands no hits from them.
            if (GetComponent<AerialDodgeHandler>().canAttack)
            {
                hasSwung = true;
                switch (currentFormchange)
                {
                    case Sora.ManaHandler.Formchange.BaseForm:
                        switch (comboState)
                        {
                            // Default covers Combo1 and any unnamed step value, and it resets
                            // comboState so the next chain goes to Combo2.
                            default:

                                comboState = ComboState.Combo1;

                                // grounded is the animator's isGrounded flag taken at entry. False
                                // means an aerial variant.
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "Air1", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // Example: the dash runs from 0.1 to 0.5 s at 10 x 1.5 = 15
                                    // units per second, and the one slot fires at 0.25 s, 1 unit
                                    // ahead with a 1.3 radius.
                                    MoveSetup(0.1f, 0.5f, 1.5f, 1.5f);

                                    //Aerial 1
                                    SphereSetup1(1.3f, 1f, 1.0f, 1.0f, 0.25f);

                                    // Slots 2 to 4 are parked again at 15 s, so only slot 1 can
                                    // fire in this step.
                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                }
                                else
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "Ground1", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // Grounded opener: a 25 units per second dash from 0.2 to 0.5
                                    // s, with two swings at 0.4 and 0.7 s.
                                    MoveSetup(0.2f, 0.5f, 2.5f, 2.5f);

                                    //Grounded 1
                                    SphereSetup1(1.3f, 1f, 1.0f, 1.0f, 0.4f);

                                    //Grounded 2
                                    SphereSetup2(1.3f, 1f, 1.0f, 1.0f, 0.7f);

                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    // Set up front, so a grounded opener can chain even when both
                                    // swings miss.
                                    hasHit = true;
                                }
                                break;
                            case ComboState.Combo2:
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "Air2", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 1f, 1f);
                                    //Aerial 2
                                    SphereSetup1(1.3f, 1f, 2.5f, 1.0f, 0.2f);

                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    // Unlike the aerial opener, this aerial step counts as
                                    // connected from the start.
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "Ground2", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.75f, 1f, 1f);

                                    //Grounded 1
                                    SphereSetup1(1.3f, 1f, 2.5f, 1.0f, 0.4f);
                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }

                                break;
                            case ComboState.Combo3:
                                if (grounded == false)
                                {
                                    // Longer move: with a duration of 1.3 s the chaining window
                                    // opens at 1.1 s.
                                    duration = 1.3f;
                                    PlayAnimation("FullBody, Override", "Air3", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.8f, 1f, 1f);

                                    //FloorSwipe
                                    SphereSetup1(1.3f, 1f, 5f, 1.0f, 0.4f);

                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.3f;
                                    PlayAnimation("FullBody, Override", "GuardBreak", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    // The dash comes only late in the move, from 0.6 to 0.8 s at
                                    // 20 units per second, and the 7x hit lands 3 units ahead at
                                    // 0.6 s.
                                    MoveSetup(0.6f, 0.8f, 2f, 2f);

                                    //Double Hit 1
                                    SphereSetup1(2f, 3f, 7.0f, 1.0f, 0.6f);

                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }

                                break;
                            case ComboState.Combo4:
                                // The finisher flag blocks any further chain, so this move always
                                // ends by returning to main once duration has elapsed.
                                isFinisher = true;

                                if (grounded == false)
                                {
                                    duration = 1.9f;
                                    PlayAnimation("FullBody, Override", "AerialFinish", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);
                                    // Schedules the voice event at 1.2 s, inside this 1.9 s move;
                                    // the sphere branch of FixedUpdate posts it once.
                                    voiceDelay = 1.2f;
                                    delayVoice = 1374903997;

                                    // The particle spawns at 0.4 s and is destroyed 1.5 s later,
                                    // at 1.9 s, when the move ends.
                                    EffectSetup(Sora.Assets.AerialFinishEffect, 0.4f, 1.5f);

                                    // A 0.5 coefficient gives 5 units per second from 0.1 to 1.8
                                    // s. In the air a vertical push of at least 1 is added on top,
                                    // so the four hits come with a slight lift on flat facing.
                                    MoveSetup(0.1f, 1.8f, 0.5f, 0.5f);

                                    //First Sheild Hit
                                    SphereSetup1(2.6f, 0, 2.0f, 1.0f, 0.4f);

                                    //Double Hit 1
                                    SphereSetup2(2.6f, 0, 2.0f, 1.0f, 0.6f);

                                    //Double Hit 2
                                    SphereSetup3(2.6f, 0, 2.0f, 1.0f, 0.8f);

                                    //Second Sheild Hit
                                    SphereSetup4(2.6f, 0, 4.0f, 1.0f, 1.4f);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.35f;
                                    PlayAnimation("FullBody, Override", "Explosion", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);

                                    // Immune lasts 1.35 - 0.2 = 1.15 s and ends as the move's last
                                    // 0.2 s begins.
                                    characterBody.AddTimedBuff(RoR2Content.Buffs.Immune, duration - earlyExitDuration);

                                    EffectSetup(Sora.Assets.ExplosionEffect, 0.4f, 1f);
                                    // Makes the explosion particle spin instead of facing forward.
                                    isExplosion = true;

                                    // A negative coefficient makes MoveSpeed -5. The forward dot
                                    // product is then clamped to 0, so from 0.6 to 0.8 s all
                                    // horizontal speed is removed and the body is pinned in place;
                                    // only a vertical part of at least -0.5 remains.
                                    MoveSetup(0.6f, 0.8f, -0.5f, -0.5f);

                                    //First Sheild Hit
                                    SphereSetup1(4.5f, 0, 2.0f, 1.0f, 0.4f);

                                    //Double Hit 1
                                    SphereSetup2(4.5f, 0, 2.0f, 1.0f, 0.6f);

                                    //Double Hit 2
                                    SphereSetup3(4.5f, 0, 2.0f, 1.0f, 0.8f);

                                    //Second Sheild Hit
                                    SphereSetup4(4.5f, 0, 5.0f, 1.0f, 1f);
                                    hasHit = true;
                                }

                                break;
                        }
                        break;

                    // Valour steps: the aerial opener leaves hasHit false until a sphere lands,
                    // while the other steps set it true at entry.
                    case Sora.ManaHandler.Formchange.ValourForm:
                        switch (comboState)
                        {
                            default:
                                comboState = ComboState.Combo1;
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourAir1", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 2.5f, 2.5f);

                                    //Diagonal Slash 1
                                    SphereSetup1(1.5f, 1f, 1f, 1f, 0.25f);

                                    //Diagonal Slash
                                    SphereSetup2(1.5f, 1f, 1f, 1f, 0.5f);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1f, 1f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1f, 1f, 15);
                                }
                                else
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourGround3", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // A coefficient of 10 gives a 100 units per second burst from
                                    // 0.2 to 0.5 s, about 30 units of travel if unobstructed.
                                    MoveSetup(0.2f, 0.5f, 10f, 10f);

                                    //Spinny Boi
                                    SphereSetup1(2.2f, 1f, 1f, 1f, 0.4f);

                                    //Spinny Boi 2
                                    SphereSetup2(2.2f, 1f, 1f, 1f, 0.42f);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1f, 1f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1f, 1f, 15);
                                    hasHit = true;
                                }
                                break;
                            case ComboState.Combo2:
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourAir2", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.5f, 2.5f, 2.5f);

                                    //Fast diag Slash
                                    SphereSetup1(1.5f, 1f, 2.5f, 1.0f, 0.2f);

                                    //Diagonal Slash
                                    SphereSetup2(1.5f, 1f, 1.0f, 1.0f, 0.45f);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourGround1", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    MoveSetup(0.1f, 0.8f, 2f, 2f);

                                    //Spinny Hand
                                    SphereSetup1(2f, 1f, 2.5f, 1.0f, 0.3f);

                                    //Spinny Hand 2
                                    SphereSetup2(2f, 1f, 2.5f, 1.0f, 0.5f);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1f, 1f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1f, 1f, 15);
                                    hasHit = true;
                                }

                                break;
                            case ComboState.Combo3:
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourAirFinish", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);

                                    // The aerial third step uses the same cross-slash table as the
                                    // aerial finisher, but it is not a finisher, so it can still
                                    // chain.
                                    MoveSetup(0.15f, 0.45f, 6f, 6f);

                                    //CrossSlash
                                    SphereSetup1(4f, 3.5f, 6.5f, 1.0f, 0.3f);

                                    //SHHHHH
                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.3f;
                                    PlayAnimation("FullBody, Override", "ValourGround2", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                    // Three stomps at 0.1, 0.2 and 0.6 s, each 2 units ahead with
                                    // a radius of 2; the first carries 7x damage.
                                    MoveSetup(0.55f, 0.8f, 4f, 4f);

                                    //Stomp Stomp
                                    SphereSetup1(2f, 2f, 7, 1.0f, 0.1f);

                                    //Stomp Stomp
                                    SphereSetup2(2f, 2f, 1f, 1.0f, 0.2f);

                                    //Stomp Stomp
                                    SphereSetup3(2f, 2f, 1f, 1.0f, 0.6f);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1f, 1f, 15);
                                    hasHit = true;
                                }

                                break;
                            // Reached by chaining from Combo3, or from any connected non-finisher
                            // Valour step when the secondary is held in the chaining window.
                            case ComboState.Combo4:
                                isFinisher = true;
                                if (grounded == false)
                                {
                                    duration = 1f;
                                    PlayAnimation("FullBody, Override", "ValourAirFinish", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);

                                    MoveSetup(0.15f, 0.45f, 6f, 6f);

                                    //CrossSlash
                                    SphereSetup1(4f, 3.5f, 6.5f, 1f, 0.3f);

                                    //SHHHHH
                                    SphereSetup2(1f, 0f, 1.0f, 1.0f, 15);

                                    //SHHHHH
                                    SphereSetup3(1f, 0f, 1.0f, 1.0f, 15);

                                    //SHHHHH
                                    SphereSetup4(1f, 0f, 1.0f, 1.0f, 15);
                                    hasHit = true;
                                }
                                else
                                {
                                    duration = 1.35f;
                                    PlayAnimation("FullBody, Override", "ValourGroundFinish", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);

                                    characterBody.AddTimedBuff(RoR2Content.Buffs.Immune, duration - earlyExitDuration);

                                    // The body is pinned as in the Base explosion while four waves
                                    // fire together at 0.6 s, centred 6, 12, 18 and 24 units ahead
                                    // with a radius of 4 each, so together they reach about 28
                                    // units out in one line.
                                    MoveSetup(0.6f, 0.8f, -0.5f, -0.5f);

                                    //Wave 1
                                    SphereSetup1(4f, 6f, 8f, 1f, 0.6f);

                                    //Wave 2
                                    SphereSetup2(4f, 12f, 8f, 1f, 0.6f);

                                    //Wave 3
                                    SphereSetup3(4f, 18f, 8f, 1.0f, 0.6f);

                                    //Wave 4
                                    SphereSetup4(4f, 24f, 8f, 1f, 0.6f);
                                    hasHit = true;
                                }
                                break;
                        }


                        break;

                    // Wisdom uses ranged orbs instead of spheres; FixedUpdate checks this form and
                    // skips the sphere slots entirely.
                    case Sora.ManaHandler.Formchange.WisdomForm:
                        // MagicLockOn replaces the AttackLockOn target chosen above. With no
                        // target here, FireOrbArrow looks again before each shot.
                        lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();


                        if (lockOn)
                        {
                            HasLockOn = true;
                        }
                        else
                        {
                            HasLockOn = false;
                            initialRotation = base.characterDirection.forward;
                        }

                        // On the ground, Combo1 and Combo2 both play the default shot and Combo3
                        // is the finisher. Default does not reset comboState, so the step keeps
                        // counting up through the chain.
                        if (grounded == true)
                        {
                            switch (comboState)
                            {
                                default:
                                    duration = 1f;
                                    PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);
                                    MoveSetup(0, 0, 0, 0);

                                    hasHit = true;
                                    break;
                                case ComboState.Combo3:
                                    // A 2.6 s move: the volley ends at 1.5 s, and the rest is
                                    // recovery before returning to main.
                                    duration = 2.6f;
                                    PlayAnimation("Body", "AtckFinishWisdom", "GroundAttack.playbackRate", this.duration);
                                    AkSoundEngine.PostEvent(1691652110, base.characterBody.gameObject);
                                    MoveSetup(0, 0, 0, 0);
                                    isFinisher = true;

                                    hasHit = true;
                                    break;
                            }
                        }
                        else
                        {
                            // The air shot resets the step to Combo1 and sets hasHit false, and
                            // orbs never set it back. The move therefore cannot chain, and OnExit
                            // turns canAttack off, so an AttackCommand entered while it stays off
                            // plays nothing.
                            duration = 1f;
                            PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", this.duration);
                            AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                            MoveSetup(0, 0.4f, 0, 0);

                            comboState = ComboState.Combo1;
                            hasHit = false;
                        }
                        break;

                    // Master form ignores grounded; each step uses one table whether the body is
                    // in the air or not.
                    case Sora.ManaHandler.Formchange.MasterForm:

                        switch (comboState)
                        {
                            default:
                                comboState = ComboState.Combo1;

                                duration = 1.3f;
                                PlayAnimation("FullBody, Override", "MasterAir1", "GroundAttack.playbackRate", this.duration);
                                AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                // A 25 units per second dash starting at 0.2 s. Its stop time of
                                // 2.0 s is later than the 1.3 s move, so the dash runs until the
                                // state hands over.
                                MoveSetup(0.2f, 2f, 2.5f, 2.5f);

                                //Thunder Slash
                                SphereSetup1(2.2f, 1f, 1f, 1f, 0.26f);

                                //Thunder Slash
                                SphereSetup2(2.2f, 1f, 1f, 1f, 0.58f);

                                //Thunder Slash
                                SphereSetup3(2.3f, 1f, 1f, 1f, 0.7f);

                                //SHHHHH
                                SphereSetup4(1f, 0f, 1f, 1f, 15);
                                hasHit = true;
                                break;
                            case ComboState.Combo2:
                                duration = 1.3f;
                                PlayAnimation("FullBody, Override", "MasterAir2", "GroundAttack.playbackRate", this.duration);
                                AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                MoveSetup(0.1f, 0.8f, 2f, 2f);

                                //Thunder Slash
                                SphereSetup1(2.2f, 1f, 1f, 1f, 0.26f);

                                //Thunder Slash
                                SphereSetup2(2.2f, 1f, 1f, 1f, 0.58f);

                                //Thunder Slash
                                SphereSetup3(2.3f, 1f, 1f, 1f, 0.7f);

                                //SHHHHH
                                SphereSetup4(1f, 0f, 1f, 1f, 15);
                                hasHit = true;
                                break;
                            case ComboState.Combo3:
                                duration = 2.6f;
                                PlayAnimation("FullBody, Override", "MasterStrike", "GroundAttack.playbackRate", this.duration);
                                AkSoundEngine.PostEvent(4078968427, base.characterBody.gameObject);

                                // MasterStrike dashes at 20 units per second for the whole move
                                // and fires seven spheres of radius 10 centred on the body, from
                                // 0.19 to 2.15 s. The first deals 7x and the rest 1x each.
                                MoveSetup(0, 2.6f, 2f, 2f);

                                //Thunder Slash
                                SphereSetup1(10f, 0f, 7f, 1f, 0.19f);

                                //Thunder Slash
                                SphereSetup2(10f, 0f, 1f, 1f, 0.65f);

                                //Thunder Slash
                                SphereSetup3(10f, 0f, 1f, 1f, 0.81f);

                                //Thunder Slash
                                SphereSetup4(10f, 0f, 1f, 1f, 0.97f);

                                //Thunder Slash
                                SphereSetup5(10f, 0f, 1f, 1f, 1.23f);

                                //Thunder Slash
                                SphereSetup6(10f, 0f, 1f, 1f, 1.62f);

                                //Thunder Slash
                                SphereSetup7(10f, 0f, 1f, 1f, 2.15f);
                                hasHit = true;
                                break;
                            // Disaster: slots 1 to 4 deal 8x at 0.5, 1, 2 and 2.5 s, and slots 5
                            // to 7 deal 1x at 3, 3.5 and 4 s, all with a radius of 10 around the
                            // body.
                            case ComboState.Combo4:
                                isFinisher = true;
                                duration = 5f;
                                PlayAnimation("FullBody, Override", "Disaster", "GroundAttack.playbackRate", this.duration);
                                AkSoundEngine.PostEvent(1374903997, base.characterBody.gameObject);

                                // Cloak lasts 5 - 0.2 = 4.8 s.
                                characterBody.AddTimedBuff(RoR2Content.Buffs.Cloak, duration - earlyExitDuration);

                                // The start of 15 is after the stop of 0, so the dash window is
                                // empty and the body does not dash; FixedUpdate instead holds its
                                // vertical speed at 0.25.
                                MoveSetup(15, 0f, 0, 0);

                                // Spawned slightly above the body and destroyed after 4 s, inside
                                // the 5 s move; FixedUpdate keeps moving it with the body while it
                                // exists.
                                disasterMagnet = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Projectiles/GravSphere"), this.transform.position + Vector3.up * 0.65f, Quaternion.Euler(base.characterDirection.forward));
                                UnityEngine.Object.Destroy(disasterMagnet, 4f);

                                //Giant Hit 1
                                SphereSetup1(10f, 0f, 8f, 1f, 0.5f);

                                //Giant Hit 2 and so on
                                SphereSetup2(10f, 0f, 8f, 1f, 1f);
                                SphereSetup3(10f, 0f, 8f, 1f, 2f);
                                SphereSetup4(10f, 0f, 8f, 1f, 2.5f);

                                SphereSetup5(10f, 0f, 1f, 1f, 3f);
                                SphereSetup6(10f, 0f, 1f, 1f, 3.5f);
                                SphereSetup7(10f, 0f, 1f, 1f, 4f);
                                hasHit = true;
                                break;
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Only stores the plan; FixedUpdate spawns the particle once fixedAge reaches Spawn.
        /// </summary>
        public void EffectSetup(GameObject obj, float Spawn, float Duration)
        {
            ParticleEffect = obj;
            ParticleSpawnTimer = Spawn;
            ParticleDuration = Duration;
        }

        /// <summary>
        /// Spawns the object at the body and schedules its destruction after Duration seconds. The
        /// caller keeps the returned object to move it each tick.
        /// </summary>
        public GameObject EffectCreate(GameObject Obj, float Duration)
        {
            GameObject effect = UnityEngine.Object.Instantiate(Obj, this.transform.position, Quaternion.Euler(base.characterDirection.forward));
            UnityEngine.Object.Destroy(effect, Duration);

            return effect;
        }


        /// <summary>
        /// Start and stop are fixedAge seconds. The speeds are coefficients that
        /// RecalculateMoveSpeed scales by 10, lerping from speed1 to speed2 across 0 to stop.
        /// </summary>
        public void MoveSetup(float start, float stop, float speed1, float speed2)
        {
            MoveStartTime = start;
            MoveStopTime = stop;
            initialSpeedCoefficient = speed1;
            finalSpeedCoefficient = speed2;
        }

        /// <summary>
        /// The seven SphereSetup methods are identical except for the slot they fill. A timer of 15
        /// parks a slot, because no move here lasts that long and spheres only fire while fixedAge
        /// is within duration.
        /// </summary>
        public void SphereSetup1(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer1 = timer;
            radius1 = radius;
            distance1 = distance;
            damageCoefficient1 = DamageCoefficient;
            procCoefficient1 = ProcCoefficient;
        }

        public void SphereSetup2(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer2 = timer;
            radius2 = radius;
            distance2 = distance;
            damageCoefficient2 = DamageCoefficient;
            procCoefficient2 = ProcCoefficient;
        }

        public void SphereSetup3(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer3 = timer;
            radius3 = radius;
            distance3 = distance;
            damageCoefficient3 = DamageCoefficient;
            procCoefficient3 = ProcCoefficient;
        }

        public void SphereSetup4(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer4 = timer;
            radius4 = radius;
            distance4 = distance;
            damageCoefficient4 = DamageCoefficient;
            procCoefficient4 = ProcCoefficient;
        }

        public void SphereSetup5(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer5 = timer;
            radius5 = radius;
            distance5 = distance;
            damageCoefficient5 = DamageCoefficient;
            procCoefficient5 = ProcCoefficient;
        }

        public void SphereSetup6(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer6 = timer;
            radius6 = radius;
            distance6 = distance;
            damageCoefficient6 = DamageCoefficient;
            procCoefficient6 = ProcCoefficient;
        }

        public void SphereSetup7(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
        {
            timer7 = timer;
            radius7 = radius;
            distance7 = distance;
            damageCoefficient7 = DamageCoefficient;
            procCoefficient7 = ProcCoefficient;
        }



        /// <summary>
        /// Hits each enemy hurt box group once per call inside a sphere placed distance units ahead
        /// of the body's chest. Each hit deals damageStat x coefficient x ASCM with a 1 s stun and
        /// grants 5 drive. Example: damageStat 12, coefficient 2.5 and ASCM 1.2 deal 36.
        /// </summary>
        public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient)
        {
            // Groups already hit in this call, so an enemy with several colliders in the sphere
            // still takes one hit. The next slot's call starts a new list, so the same enemy can
            // be hit again then.
            List<HurtBoxGroup> HurtboxesHit = new List<HurtBoxGroup>();
            // The centre sits 0.8 units above the motor's position and is pushed along the current
            // facing by distance; a distance of 0 centres the sphere on the body.
            Vector3 PointOfFocus = characterMotor.transform.position + Vector3.up * 0.8f + base.characterDirection.forward * distance;
            Collider[] targets = Physics.OverlapSphere(PointOfFocus, radius, LayerIndex.entityPrecise.mask);
            foreach (Collider collider in targets)
            {
                HurtBox hurtbox = collider.GetComponentInChildren<HurtBox>();
                // Skips colliders whose group is already in the list.
                if (!(HurtboxesHit.Where((HurtBoxGroup x) => x == hurtbox.hurtBoxGroup).Count() > 0))
                {
                    // Targets on the attacker's own team are ignored.
                    if (hurtbox.GetComponent<HurtBox>().teamIndex != teamComponent.teamIndex)
                    {
                        HurtboxesHit.Add(hurtbox.hurtBoxGroup);
                        DamageInfo damageInfo = new DamageInfo();
                        damageInfo.damage = damageStat * DamageCoefficient * ASCM;
                        damageInfo.attacker = base.gameObject;
                        damageInfo.procCoefficient = ProcCoefficient;
                        damageInfo.position = hurtbox.transform.position;
                        damageInfo.crit = RollCrit();
                        damageInfo.damageType = DamageType.Stun1s;
                        hurtbox.healthComponent.TakeDamage(damageInfo);
                        hurtbox = null;
                        damageInfo = null;

                        // Any landed hit marks the move as connected, which lets aerial openers
                        // chain and keeps canAttack on after exit.
                        hasHit = true;

                        // Drive is gained per target hit: a sphere that catches three enemies
                        // gives 15.
                        GetComponent<Sora.ManaHandler>().GainDrive(5f);
                    }
                }
            }
        }
        /// <summary>
        /// Sends one homing HuntressArrowOrb to lockOn for body damage x damageCo. Unlike
        /// SphereAttack, it ignores ASCM, applies no stun, grants no drive and leaves hasHit alone.
        /// </summary>
        private void FireOrbArrow(float damageCo)
        {
            // Looks for a target again when none is held. A target found here is kept for the rest
            // of the move, and the body also starts facing it.
            if (lockOn == null)
            {
                lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();
            }

            GenericDamageOrb damageOrb = new HuntressArrowOrb();
            damageOrb.damageValue = base.characterBody.damage * damageCo;
            // Crit is rolled separately for each orb from the body's crit chance.
            damageOrb.isCrit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master);
            damageOrb.teamIndex = TeamComponent.GetObjectTeam(base.gameObject);
            damageOrb.attacker = base.gameObject;
            damageOrb.procCoefficient = 1f;

            HurtBox hurtBox = lockOn;
            // With no target even after the retry, the shot is skipped without any effect.
            if (hurtBox)
            {
                damageOrb.origin = base.transform.position;
                damageOrb.target = hurtBox;
                OrbManager.instance.AddOrb(damageOrb);
            }
        }

        /// <summary>
        /// Only a move that actually swung updates canAttack, setting it to hasHit: a connected
        /// move keeps attacks allowed, and a whiff turns them off.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (hasSwung == true)
            {
                GetComponent<AerialDodgeHandler>().canAttack = hasHit;
            }
        }

        /// <summary>
        /// Only chaining is limited to the authority. Hit timing, facing, dash, magnet and particle
        /// updates run on every instance that ticks, in that order.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority)
            {
                // Chaining window: from duration - 0.2 s to duration, for example 0.8 to 1.0 s for
                // a 1 s move.
                if (base.fixedAge >= this.duration - earlyExitDuration)
                {

                    // A held primary plus a connected, non-finisher move chains to the next step.
                    // The new instance gets comboState + 1 before the machine enters it.
                    if (base.inputBank.skill1.down && hasHit == true && isFinisher == false)
                    {
                        AttackCommand nextAttack = new AttackCommand();
                        // Combo4 + 1 is not a named step, so it lands in each form's default
                        // branch.
                        nextAttack.comboState = (AttackCommand.ComboState)(((int)this.comboState) + 1);
                        this.outer.SetNextState(nextAttack);
                        return;

                    }
                    else if (currentFormchange == Sora.ManaHandler.Formchange.ValourForm && base.inputBank.skill2.down && hasHit == true && isFinisher == false)
                    {
                        // Valour only: the secondary jumps straight to the Combo4 finisher from
                        // any connected non-finisher step. The primary is checked first and wins
                        // if both are held.
                        AttackCommand nextAttack = new AttackCommand();
                        nextAttack.comboState = ComboState.Combo4;
                        this.outer.SetNextState(nextAttack);
                        return;

                    }
                    else if (base.fixedAge >= this.duration)
                    {
                        // Without a chain input, the state returns to main once the full duration
                        // has elapsed.
                        this.outer.SetNextStateToMain();
                        return;
                    }

                }
            }

            //Specific Forms need the SphereAttack code to only occur once during a move, not more and not less

            //Base, Valour, and Master Form
            if (currentFormchange != Sora.ManaHandler.Formchange.WisdomForm)
            {
                //fixedAge is the current time that the move has been in play in seconds
                if (base.fixedAge <= this.duration)
                {
                    //if fired is false - which it is at the start of each attack
                    //once fixedAge is at the timer amount - which i have set at the start of the attack
                    //THEN fire the SphereAttack, this will only occur once
                    if (!fired1 && base.fixedAge >= timer1)
                    {
                        SphereAttack(radius1, distance1, damageCoefficient1, procCoefficient1);
                        fired1 = true;
                    }

                    if (!fired2 && base.fixedAge >= timer2)
                    {
                        SphereAttack(radius2, distance2, damageCoefficient2, procCoefficient2);
                        fired2 = true;
                    }

                    if (!fired3 && base.fixedAge >= timer3)
                    {
                        SphereAttack(radius3, distance3, damageCoefficient3, procCoefficient3);
                        fired3 = true;
                    }

                    if (!fired4 && base.fixedAge >= timer4)
                    {
                        SphereAttack(radius4, distance4, damageCoefficient4, procCoefficient4);
                        fired4 = true;
                    }

                    if (!fired5 && base.fixedAge >= timer5)
                    {
                        SphereAttack(radius5, distance5, damageCoefficient5, procCoefficient5);
                        fired5 = true;
                    }

                    if (!fired6 && base.fixedAge >= timer6)
                    {
                        SphereAttack(radius6, distance6, damageCoefficient6, procCoefficient6);
                        fired6 = true;
                    }

                    if (!fired7 && base.fixedAge >= timer7)
                    {
                        SphereAttack(radius7, distance7, damageCoefficient7, procCoefficient7);
                        fired7 = true;
                    }

                    // Posted once, and only outside Wisdom form while fixedAge is within duration.
                    if (!hasSpoken && base.fixedAge >= voiceDelay)
                    {
                        AkSoundEngine.PostEvent(delayVoice, base.characterBody.gameObject);
                        hasSpoken = true;
                    }



                }
                //Wisdom Form
            }
            else
            {
                // Wisdom's normal shots fire at 0.2, 0.35 and 0.5 s. The finisher fires nine shots
                // between 0.1 and 1.5 s with growing damage, the last at 3 times damage. A move that
                // never swung fires none.
                if (hasSwung && base.fixedAge <= this.duration)
                {
                    // The normal shots total 1 + 1 + 1.2 = 3.2x body damage, and the finisher
                    // volley totals 5 x 1 + 3 x 1.5 + 3 = 12.5x.
                    if (!isFinisher)
                    {
                        if (!fired1 && base.fixedAge >= 0.2f)
                        {
                            FireOrbArrow(1f);
                            fired1 = true;
                        }
                        if (!fired2 && base.fixedAge >= 0.35f)
                        {
                            FireOrbArrow(1f);
                            fired2 = true;
                        }
                        if (!fired3 && base.fixedAge >= 0.5f)
                        {
                            FireOrbArrow(1.2f);
                            fired3 = true;
                        }
                    }
                    else
                    {
                        if (base.fixedAge >= shot1 && !firedShot1)
                        {
                            FireOrbArrow(1f);
                            firedShot1 = true;
                        }
                        if (base.fixedAge >= shot2 && !firedShot2)
                        {
                            FireOrbArrow(1f);
                            firedShot2 = true;
                        }
                        if (base.fixedAge >= shot3 && !firedShot3)
                        {
                            FireOrbArrow(1f);
                            firedShot3 = true;
                        }
                        if (base.fixedAge >= shot4 && !firedShot4)
                        {
                            FireOrbArrow(1f);
                            firedShot4 = true;
                        }
                        if (base.fixedAge >= shot5 && !firedShot5)
                        {
                            FireOrbArrow(1f);
                            firedShot5 = true;
                        }
                        if (base.fixedAge >= shot6 && !firedShot6)
                        {
                            FireOrbArrow(1.5f);
                            firedShot6 = true;
                        }
                        if (base.fixedAge >= shot7 && !firedShot7)
                        {
                            FireOrbArrow(1.5f);
                            firedShot7 = true;
                        }
                        if (base.fixedAge >= shot8 && !firedShot8)
                        {
                            FireOrbArrow(1.5f);
                            firedShot8 = true;
                        }
                        if (base.fixedAge >= shot9 && !firedShot9)
                        {
                            FireOrbArrow(3f);
                            firedShot9 = true;
                        }
                    }


                }
            }
            // Facing follows the target each tick. moveVector turns the body toward it, and
            // forwardDirection also aims the dash at it, including any vertical angle.
            if (lockOn != null)
            {
                this.forwardDirection = (lockOn.transform.position - base.transform.position).normalized;
                base.characterDirection.moveVector = this.forwardDirection;
            }
            else
            {
                this.forwardDirection = base.characterDirection.forward;
            }

            if (currentFormchange == Sora.ManaHandler.Formchange.MasterForm)
            {
                if (isFinisher)
                {
                    // The Master finisher sets vertical speed to 0.25 each tick, so the body does
                    // not fall during Disaster.
                    characterMotor.velocity.y = 0.25f;
                }


            }

            // The dash applies only inside the window from MoveStartTime to MoveStopTime; outside
            // it, the motor's velocity is left to normal movement.
            if (base.fixedAge >= MoveStartTime && base.fixedAge <= MoveStopTime)
            {
                if (base.characterMotor && base.characterDirection)
                {
                    if (grounded == false)
                    {
                        // Air dash: horizontal speed along forwardDirection, with a vertical push
                        // of at least 1 added. Example: flat facing and a MoveSpeed of 15 give 15
                        // forward and 1 up.
                        RecalculateMoveSpeed();
                        Vector3 vector = this.forwardDirection * this.MoveSpeed;
                        float y = vector.y;
                        vector.y = 0f;
                        // Only the forward part survives, never a backward one: a negative
                        // MoveSpeed clamps d to 0 and cancels horizontal motion.
                        float d = Mathf.Max(Vector3.Dot(vector, this.forwardDirection), 0f);
                        vector = this.forwardDirection * d;
                        vector.y += Mathf.Max(y, 1f);
                        base.characterMotor.velocity = vector;
                    }
                    else
                    {
                        // Ground dash: shaped the same way, but the vertical push is at least
                        // -0.5, so flat facing adds no upward speed.
                        RecalculateMoveSpeed();
                        Vector3 vector = this.forwardDirection * this.MoveSpeed;
                        float y = vector.y;
                        vector.y = 0f;
                        float d = Mathf.Max(Vector3.Dot(vector, this.forwardDirection), 0f);
                        vector = this.forwardDirection * d;
                        vector.y += Mathf.Max(y, -0.5f);
                        base.characterMotor.velocity = vector;
                    }

                }


            }

            if (disasterMagnet)
            {
                disasterMagnet.transform.position = this.transform.position + Vector3.up * 0.65f;
            }

            // Once the spawn time passes, the first tick creates the effect. Later ticks move it
            // to the body and either spin it at 300 degrees per second or align it with the
            // facing.
            if (base.fixedAge >= ParticleSpawnTimer)
            {
                if (CurrentParticle == null && ParticleEffect != null)
                {
                    CurrentParticle = EffectCreate(ParticleEffect, ParticleDuration);
                }
                else
                {
                    CurrentParticle.transform.position = this.transform.position;
                    if (isExplosion)
                    {
                        CurrentParticle.transform.Rotate(Vector3.down, 300f * Time.fixedDeltaTime);
                    }
                    else
                    {
                        CurrentParticle.transform.forward = base.characterDirection.forward;
                    }
                }


            }
        }

        /// <summary>
        /// Lerp clamps its fraction to 0..1, so past MoveStopTime the speed stays at
        /// finalSpeedCoefficient; with equal coefficients the result is simply 10 x coefficient.
        /// </summary>
        private void RecalculateMoveSpeed()
        {
            MoveSpeed = 10f * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, base.fixedAge / MoveStopTime);
        }
    }
}

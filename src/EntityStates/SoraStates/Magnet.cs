/*
 * Casts Magnet: spends mana, then after 0.4 s spawns a GravSphere projectile above the caster
 * along the aim ray, with no damage of its own. OnEnter picks the animation and, on the ground, a
 * speed buff; FixedUpdate fires once, lets a held skill key chain into the Combo3 finisher of
 * Fire, Blizzard or Thunder near the end, and limits movement until returning to main.
 */
using Sora;
using RoR2;
using UnityEngine;
using RoR2.Projectile;
using RoR2.Orbs;

namespace EntityStates.SoraStates
{
    public class Magnet : BaseSkillState
    {
        ManaHandler manaHandler;
        /// <summary>
        /// Spent once per cast when manaState is true.
        /// </summary>
        public static float cost = 35f;
        private float duration;
        private bool hasShot = false;
        private float shootDelay;
        private float earlyExitDuration = 0.1f;
        HurtBox lockOn;
        bool grounded;

        public override void OnEnter()
        {
            base.OnEnter();
            grounded = characterMotor.isGrounded;
            manaHandler = GetComponent<ManaHandler>();
            // Unlike the other spells, mana is spent and timings are set without an authority
            // check; only firing and chaining are authority-gated.
            if (manaHandler.manaState == true)
            {
                manaHandler.SpendMana(cost);
                if (grounded == true)
                {
                    duration = 1.3f;
                    PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
                    AkSoundEngine.PostEvent(3408704908, gameObject);
                    shootDelay = 0.4f;
                    // Only grounded casts get the buff, for 1.3 - 0.1 = 1.2 s.
                    characterBody.AddTimedBuff(BuffIndex.CloakSpeed, duration - earlyExitDuration);

                }
                else if (grounded == false)
                {
                    duration = 1.3f;
                    PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
                    AkSoundEngine.PostEvent(3408704908, characterBody.gameObject);
                    shootDelay = 0.4f;
                }
            }
            else
            {
                // Duration 0 ends the state on its first tick, before the 15 s shootDelay, so no
                // sphere spawns.
                duration = 0;
                shootDelay = 15;
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= shootDelay && !hasShot)
            {
                // The prefab is loaded by resource path and spawned 2.5 units above the body along
                // the aim ray, with zero damage, zero force and no crit.
                ProjectileManager.instance.FireProjectile(Resources.Load<GameObject>("Prefabs/Projectiles/GravSphere"), transform.position + new Vector3(0f, 2.5f, 0f), Util.QuaternionSafeLookRotation(GetAimRay().direction), gameObject, 0f, 0f, false, DamageColorIndex.Default, null, 0f);
                hasShot = true;
            }
            if (isAuthority && fixedAge >= duration - earlyExitDuration)
            {
                if (inputBank.skill1.down)
                {
                    Fire fire = new Fire();
                    // Any follow-up from Magnet is Combo3, that skill's finisher, and cannot chain
                    // further.
                    fire.comboState = Fire.ComboState.Combo3;
                    outer.SetNextState(fire);
                    return;
                }
                else if (inputBank.skill2.down)
                {
                    Blizzard blizzard = new Blizzard();
                    blizzard.comboState = Blizzard.ComboState.Combo3;
                    outer.SetNextState(blizzard);
                    return;
                }
                else if (inputBank.skill3.down)
                {
                    Thunder thunder = new Thunder();
                    thunder.comboState = Thunder.ComboState.Combo3;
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
                // Vertical speed is zeroed and horizontal speed clamped to 2 until the cast ends.
                characterMotor.velocity.y = 0;
                characterMotor.velocity.x = Mathf.Clamp(characterMotor.velocity.x, -2f, 2f);
                characterMotor.velocity.z = Mathf.Clamp(characterMotor.velocity.z, -2f, 2f);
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

/*
 * Switches the character into Wisdom form when driveAmount is at least 3. After the entry
 * animation, sound, effect and a ChangeDelay-long CloakSpeed and Immune buff, FixedUpdate keeps
 * the effect on the body, hits enemies in a 30-unit sphere at 0.2 s, and holds the caster still.
 * Once ChangeDelay passes it calls ManaHandler.ToWisdom with the model's CharacterModel and
 * Animator, then returns to main.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace EntityStates.SoraStates
{
    public class WisdomFormchange : BaseSkillState
    {
        ManaHandler manaHandler;
        /// <summary>
        /// Length of the wind-up and both buffs; the switch runs on the first tick after it.
        /// </summary>
        public float ChangeDelay = 1.25f;
        /// <summary>
        /// 0 when drive is short, so the state ends immediately; 15 is only an outer limit, since
        /// ChangeDelay is reached first.
        /// </summary>
        private float duration = 0f;
        GameObject obj;
        bool started = false;
        bool hasExploded = false;

        public override void OnEnter()
        {
            base.OnEnter();
            manaHandler = GetComponent<ManaHandler>();
            if (manaHandler.driveAmount >= 3)
            {
                PlayAnimation("Body", "Drive Explosion", "", 1.0f);
                AkSoundEngine.PostEvent(2409669269, characterBody.gameObject);
                started = true;
                obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion1, base.transform.position, UnityEngine.Quaternion.LookRotation(characterDirection.forward));
                // The effect lives 1 s and follows the body in FixedUpdate until then.
                UnityEngine.Object.Destroy(obj, 1f);
                characterBody.AddTimedBuff(RoR2.BuffIndex.CloakSpeed, ChangeDelay);
                characterBody.AddTimedBuff(RoR2.BuffIndex.Immune, ChangeDelay);
                duration = 15;
            }
        }
        /// <summary>
        /// Damages each enemy body inside the sphere once, with damageStat times DamageCoefficient
        /// and a 1 s stun.
        /// </summary>
        public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient)
        {
            List<RoR2.HurtBoxGroup> list = new List<RoR2.HurtBoxGroup>();
            // The center is 0.8 units above the body plus forward times distance; distance 0
            // centers it on the caster.
            Vector3 position = characterMotor.transform.position + UnityEngine.Vector3.up * 0.8f + characterDirection.forward * distance;
            foreach (Collider collider in Physics.OverlapSphere(position, radius, RoR2.LayerIndex.entityPrecise.mask))
            {
                RoR2.HurtBox hurtbox = collider.GetComponentInChildren<RoR2.HurtBox>();
                // Bodies already hit through another collider of the same HurtBoxGroup are
                // skipped, as are same-team bodies.
                if (list.Where((x) => x == hurtbox.hurtBoxGroup).Count() <= 0 && !(hurtbox.GetComponent<RoR2.HurtBox>().teamIndex == teamComponent.teamIndex))
                {
                    list.Add(hurtbox.hurtBoxGroup);
                    var dmginfo = new RoR2.DamageInfo();
                    dmginfo.damage = damageStat * DamageCoefficient;
                    dmginfo.attacker = base.gameObject;
                    dmginfo.procCoefficient = ProcCoefficient;
                    dmginfo.position = hurtbox.transform.position;
                    dmginfo.crit = RollCrit();
                    dmginfo.damageType = RoR2.DamageType.Stun1s;
                    hurtbox.healthComponent.TakeDamage(dmginfo);
                    hurtbox = null;
                    dmginfo = null;
                }
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (obj)
            {
                obj.transform.position = transform.position;
            }
            // Runs once at 0.2 s, and only if the state is still active then.
            if (!hasExploded && fixedAge >= 0.20f)
            {
                SphereAttack(30f, 0f, 1f, 1f);
                hasExploded = true;
            }
            // Requires started, so no form change happens when the drive check failed.
            if (fixedAge > ChangeDelay && started)
            {
                manaHandler.ToWisdom(characterDirection.modelAnimator.gameObject.GetComponent<RoR2.CharacterModel>(), characterDirection.modelAnimator.gameObject.GetComponent<Animator>());
                outer.SetNextStateToMain();
            } else if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
            else
            {
                // Movement is zeroed every tick until the switch.
                characterMotor.velocity = Vector3.zero;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Only Death-level interrupts can cancel the transformation.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

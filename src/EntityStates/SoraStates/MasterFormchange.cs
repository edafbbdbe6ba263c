/*
 * Entity state for changing into Master form. OnEnter starts the change only when at least four
 * drive points are banked: it plays the animation and sound, spawns an explosion effect and grants
 * immunity for ChangeDelay seconds. FixedUpdate keeps the effect on the body, deals one stunning
 * burst around it at 0.2 s and holds the character still. After ChangeDelay it hands the model's
 * CharacterModel and Animator to ManaHandler.ToMaster, then returns to the main state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RoR2;

namespace EntityStates.SoraStates
{
    public class MasterFormchange : BaseSkillState
    {
        private ManaHandler manaHandler;
        public float ChangeDelay = 1.25f;
        /// <summary>
        /// Exit deadline; it stays at 0 when OnEnter finds too little drive, so the first
        /// FixedUpdate returns to the main state before the 0.2 s burst.
        /// </summary>
        private float duration = 0f;
        private bool started = false;
        private GameObject obj;
        private bool hasExploded = false;

        public override void OnEnter()
        {
            base.OnEnter();
            manaHandler = base.GetComponent<ManaHandler>();

            if (manaHandler.driveAmount >= 4)
            {
                base.PlayAnimation("Body", "Drive Explosion", "", 1f);
                AkSoundEngine.PostEvent(1172985579, base.characterBody.gameObject);
                this.started = true;
                this.obj = UnityEngine.Object.Instantiate<GameObject>(Sora.Assets.DriveExplosion1, base.transform.position, Quaternion.LookRotation(base.characterDirection.forward));
                UnityEngine.Object.Destroy(this.obj, 1f);
                // Both buffs last exactly ChangeDelay, covering the whole wait until ToMaster
                // runs.
                base.characterBody.AddTimedBuff(BuffIndex.Immune, this.ChangeDelay);
                base.characterBody.AddTimedBuff(BuffIndex.HiddenInvincibility, this.ChangeDelay);
                duration = 15f;
            }
        }

        public void SphereAttack(float radius,float distance,float DamageCoefficient,float ProcCoefficient)
        {
            List<HurtBoxGroup> hurtBoxGroupList = new List<HurtBoxGroup>();
            // The sphere sits 0.8 above the body's position and distance units ahead of its
            // facing; the only call uses radius 30 and distance 0, which centres it on the
            // character.
            Vector3 p = base.characterMotor.transform.position + Vector3.up * 0.8f + base.characterDirection.forward * distance;
            foreach (Collider collider in Physics.OverlapSphere(p, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtbox = collider.GetComponentInChildren<HurtBox>();
                // Several colliders can belong to one enemy, so each HurtBoxGroup is damaged only
                // once per call.
                if (hurtBoxGroupList.Where(x => x == hurtbox.hurtBoxGroup).Count() <= 0)
                {
                    if (hurtbox.GetComponent<HurtBox>().teamIndex != this.teamComponent.teamIndex)
                    {
                        hurtBoxGroupList.Add(hurtbox.hurtBoxGroup);
                        DamageInfo damageInfo = new DamageInfo();

                        // Damage is the body's damage stat scaled by the coefficient; the hit also
                        // rolls for a crit and stuns for one second.
                        damageInfo.damage = this.damageStat * DamageCoefficient;
                        damageInfo.attacker = base.gameObject;
                        damageInfo.procCoefficient = ProcCoefficient;
                        damageInfo.position = hurtbox.transform.position;
                        damageInfo.crit = base.RollCrit();
                        damageInfo.damageType = DamageType.Stun1s;

                        hurtbox.healthComponent.TakeDamage(damageInfo);
                    }
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (obj)
            {
                obj.transform.position = base.transform.position;
            }
            if (!this.hasExploded && base.fixedAge >= 0.2f)
            {
                SphereAttack(30f, 0f, 1f, 1f);
                this.hasExploded = true;
            }
            // ToMaster checks the drive cost again and takes the points, so this state never
            // deducts them itself.
            if (base.fixedAge > this.ChangeDelay && this.started)
            {
                manaHandler.ToMaster(base.characterDirection.modelAnimator.gameObject.GetComponent<CharacterModel>(), base.characterDirection.modelAnimator.gameObject.GetComponent<Animator>());
                this.outer.SetNextStateToMain();
            }
            else if (base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
            else
            {
                // Velocity is zeroed every step while waiting, which pins the character in place.
                base.characterMotor.velocity = Vector3.zero;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interrupts at Vehicle priority or higher can end the transformation early.
            return InterruptPriority.Vehicle;
        }
    }
}

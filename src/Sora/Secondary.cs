/*
 * Keyblade throw state. On entry it clears SoraBehaviour.canExecute, plays the air throw and hops.
 * A quarter of the way through its 0.75 s duration, it hides the held keyblade and fires the key
 * projectile. At 0.75 s the authority returns to main. OnExit shows the keyblade again and
 * restores canExecute, which GlideState and Primary check before letting other skills cancel them.
 */
using R2API.Networking.Interfaces;
using RoR2.Projectile;
using RoR2;
using UnityEngine;
using EntityStates;

namespace Sora
{
    internal class Secondary : SoraBaseState
    {
        private float duration = 0.75f;
        private float fireDelay = 0.25f;

        private float damageCoefficient = 4.6f;

        private bool hasFired;
        private GameObject keyblade;

        public override void OnEnter()
        {
            base.OnEnter();

            // Clearing canExecute stops Primary and GlideState from cancelling into other skills
            // while this throw runs.
            behaviour.canExecute = false;
            PlayAnimation("FullBody, Override", "Throw-Air", "M2", duration);
            SmallHop(characterMotor, 5);

            keyblade = childLocator.FindChild("key").gameObject;

            if (RoR2Application.rng.RangeInt(0, 100) <= 40 && !shadow)
            {
                AkSoundEngine.PostEvent(riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magic : Sounds.Play_Sora_VO_EN_Magic, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // fireDelay is a fraction of duration: 0.75 * 0.25 = 0.1875 s. hasFired limits each
            // state to one throw. Hiding the keyblade and the effects run on every copy, but only
            // the authority spawns the projectile.
            if (fixedAge >= duration * fireDelay && !hasFired)
            {
                hasFired = true;
                keyblade.SetActive(false);
                Fire();
            }

            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Fire()
        {
            AkSoundEngine.PostEvent(Sounds.Play_Sora_Throw, gameObject);
            // A second, larger hop lifts the body at the moment of release.
            SmallHop(characterMotor, 15);
            float recoil = 3f;
            // With recoil 3, the camera kick spans -7.5 to -8.25 vertically and -2.25 to 2.25
            // horizontally.
            AddRecoil(-2.5f * recoil, -2.75f * recoil, -0.75f * recoil, 0.75f * recoil);
            characterBody.AddSpreadBloom(behaviour.spreadBloom);

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                // A locked target overrides aim: the projectile starts at the aim origin but flies
                // along the direction from the body's core toward that target; otherwise it
                // follows the aim ray.
                Vector3 direction = lockedTarget ? (lockedTarget.transform.position - characterBody.corePosition).normalized : aimRay.direction;

                // The projectile deals 4.6x body damage with a one-second stun flagged as area
                // damage, and no homing target is set.
                var fireProjectileInfo = new FireProjectileInfo
                {

                    crit = RollCrit(),
                    damage = characterBody.damage * damageCoefficient,
                    damageTypeOverride = DamageType.Stun1s | DamageType.AOE,
                    damageColorIndex = DamageColorIndex.Default,
                    force = 500,
                    owner = gameObject,
                    position = aimRay.origin,
                    procChainMask = default,
                    projectilePrefab = Prefabs.keyProjectile,
                    rotation = Quaternion.LookRotation(direction),
                    target = null,
                };

                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }
        }

        public override void OnExit()
        {
            if (keyblade)
            {
                keyblade.SetActive(true);
            }

            // Restoring canExecute here covers both a normal end and an interrupt, since it was
            // cleared on entry.
            behaviour.canExecute = true;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

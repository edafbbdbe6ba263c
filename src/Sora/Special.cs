/*
 * Performs one cast of the spell selected in behaviour.currentMagic. OnEnter reads the spell index
 * on the authority, then sets the duration, animation, voice line and any setup for that spell,
 * and spends MP. FixedUpdate keeps the body facing the aim and fires the spell's payload once,
 * when the animator's "Curve" value rises above zero. It returns to the main state once duration
 * has passed. The projectile, healing and reflect helpers do the actual work. OnSerialize and
 * OnDeserialize carry the spell index, so other peers pick the same branch. canExecute stays false
 * for the whole state, which blocks Sora's skills through SoraSkillDef.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace Sora
{
    internal class Special : SoraBaseState
    {
        /// <summary>
        /// Set from behaviour on the authority in OnEnter and from OnDeserialize elsewhere;
        /// otherwise it stays 0.
        /// </summary>
        int currentMagic = 0;
        /// <summary>
        /// One-shot latch, so each spell's payload fires on only a single tick.
        /// </summary>
        bool cast = true;
        float duration;
        /// <summary>
        /// Built only for spell 0 and used only in that branch.
        /// </summary>
        OverlapAttack overlapAttack;
        uint VO;

        public override void OnEnter()
        {
            base.OnEnter();
            // SoraSkillDef returns false for every slot while this is false. OnExit restores it.
            behaviour.canExecute = false;

            // FixedUpdate treats Curve above zero as the release moment, so the value is cleared
            // first. Spell 0 sets it to 1 straight away.
            animator.SetFloat("Curve", 0);
            string animationStateName = "";

            // Only the authority reads the live selection. Other peers keep the value they
            // received in OnDeserialize.
            if (isAuthority)
            {
                currentMagic = behaviour.currentMagic;
            }

            // With reflectRadius 4.5 the search covers 6 units. AllyHeal relies on this radius
            // being set here.
            search.radius = reflectRadius + 1.5f;
            search.mask = LayerIndex.entityPrecise.mask;

            // An index outside 0–7 leaves duration at 0 and the animation name empty, so the state
            // ends on the authority's first tick.
            switch (currentMagic)
            {
                case 0:
                    animator.SetFloat("Curve", 1);
                    duration = 0.65f;
                    // Spell 0 zeroes the current velocity before the hop, so the burst starts from
                    // rest.
                    characterMotor.velocity = Vector3.zero;
                    SmallHop(characterMotor, 15);
                    animationStateName = "Firaga-Air";
                    // The direction is captured once at entry, and FixedUpdate pushes the body
                    // along it for the whole spell.
                    direction = GetAimRay().direction;
                    overlapAttack = InitMeleeOverlap(fireDamage, Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab"), modelTransform, "Fire");
                    // Ignition is added to whatever damage type InitMeleeOverlap set up.
                    overlapAttack.damageType = DamageType.IgniteOnHit;
                    EffectManager.SimpleMuzzleFlash(Prefabs.fireSpinEffect, gameObject, "center", false);
                    // The voice line uses the Riku line when riku is set, otherwise the Japanese
                    // or English line per jp_VO.
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Fire : Sounds.Play_Sora_VO_EN_Fire;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Fire_Cast, gameObject);
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Fire_Fire, gameObject);
                    break;
                case 1:
                    duration = 1.25f;
                    animationStateName = "Blizzaga-Air";
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magic : Sounds.Play_Sora_VO_EN_Magic;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Blizzard_Cast, gameObject);
                    break;
                case 2:
                    duration = 1.45f;
                    animationStateName = "Thundaga-Air";
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Thunder : Sounds.Play_Sora_VO_EN_Thunder;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Thunder_Cast, gameObject);
                    break;
                case 3:
                    duration = 1.25f;
                    animationStateName = "Thundaga-Air";
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magic : Sounds.Play_Sora_VO_EN_Magic;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Water_Cast, gameObject);
                    EffectManager.SimpleMuzzleFlash(Prefabs.waterCastEffect, gameObject, "base", false);
                    break;
                case 4:
                    duration = 1.25f;
                    animationStateName = "Curaga-Air";
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magic : Sounds.Play_Sora_VO_EN_Magic;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Wind_Cast, gameObject);
                    break;
                case 5:
                    duration = 0.85f;
                    // Spell 5 reuses the Firaga-Air animation.
                    animationStateName = "Firaga-Air";
                    if (NetworkServer.active)
                    {
                        // The buff is added on the server only. OnExit removes it however the
                        // state ends.
                        characterBody.AddBuff(Prefabs.reflect);
                    }
                    EffectManager.SimpleMuzzleFlash(Prefabs.reflectShieldEffect, gameObject, "center", false);
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Reflect : Sounds.Play_Sora_VO_EN_Reflect;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Reflect_Cast, gameObject);
                    break;
                case 6:
                    duration = 1.5f;
                    animationStateName = "Thundaga-Air";
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magnet : Sounds.Play_Sora_VO_EN_Magnet;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Magnet_Cast, gameObject);
                    break;
                case 7:
                    duration = 0.75f;
                    animationStateName = "Curaga-Air";
                    // All current MP is captured here, before ConsumeMP runs below. Spell 7 heals
                    // fullHealth * cureCost to self and half that to allies. For example,
                    // fullHealth 200 and cureCost 0.5 give 100 and 50.
                    cureCost = behaviour.mpValue;
                    VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Heal : Sounds.Play_Sora_VO_EN_Heal;
                    AkSoundEngine.PostEvent(Sounds.Play_Sora_Heal_Cast, gameObject);
                    break;
            }



            // A roll of 40 or below replaces the spell-specific line with the generic magic line.
            if (RoR2Application.rng.RangeInt(0, 100) <= 40)
            {
                VO = riku ? Sounds.Play_Riku_VO_Magic : jp_VO ? Sounds.Play_Sora_VO_JP_Magic : Sounds.Play_Sora_VO_EN_Magic;
            }

            // Shadow copies cast silently.
            if (!shadow)
            {
                AkSoundEngine.PostEvent(VO, gameObject);
            }


            if (isAuthority)
            {
                // Spent after the switch, so spell 7 has already read the MP value it heals with.
                behaviour.ConsumeMP(currentMagic);
            }

            // The animation's "Special" playback parameter is scaled to this spell's duration.
            PlayAnimation("FullBody, Override", animationStateName, "Special", duration);
        }

        public override void OnExit()
        {
            // Checks for the buff rather than the spell index, so it clears Reflect whether the
            // state ran its full length or was interrupted.
            if (NetworkServer.active && characterBody.HasBuff(Prefabs.reflect))
            {
                characterBody.RemoveBuff(Prefabs.reflect);
            }

            // Re-opens skill execution blocked in OnEnter.
            behaviour.canExecute = true;
            base.OnExit();
        }

        Vector3 direction;
        /// <summary>
        /// Filled from lastTarget each tick. Thundaga and Aeroga land here; it stays Vector3.zero
        /// if no target was ever seen.
        /// </summary>
        Vector3 position;
        /// <summary>
        /// Scale for spell 0's root motion, multiplied by the curve value and by moveSpeedStat.
        /// </summary>
        float fireSpeed = 0.2f;
        float fireDamage = 10;
        /// <summary>
        /// Shorter than spell 0's 0.65s duration, so the fire hitbox is active only for the first
        /// 0.45s.
        /// </summary>
        float fireDuration = 0.45f;
        /// <summary>
        /// Runs from 1 at the start to 0 at the end, so the fire burst eases off to a stop.
        /// </summary>
        AnimationCurve curve = AnimationCurve.EaseInOut(0, 1, 1, 0);

        /// <summary>
        /// Damage fields are multipliers on the body's damage stat.
        /// </summary>
        float blizzDamage = 9;

        float thunderDamage = 7.5f;
        float thunderRadius = 12;

        float waterDamage = 10;

        float aeroDamage = 0.55f;

        float reflectRadius = 4.5f;

        /// <summary>
        /// Shared by AllyHeal and the other search helper; its radius is set in OnEnter.
        /// </summary>
        SphereSearch search = new SphereSearch();

        float cureCost = 0;

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The aim is flattened to the ground plane. An aim straight up or down gives a zero
            // vector and is skipped rather than normalized.
            Vector2 vector = Util.Vector3XZToVector2XY(GetAimRay().direction);
            if (vector != Vector2.zero)
            {
                vector.Normalize();
                Vector3 moveVector = new Vector3(vector.x, 0, vector.y).normalized;
                characterDirection.moveVector = moveVector;
            }

            // Read each tick. Combined with cast, it makes most spells fire on the first tick the
            // animation drives Curve positive.
            bool isCasting = animator.GetFloat("Curve") > 0;

            if (lastTarget)
            {
                // If lastTarget is lost, position keeps its last value.
                position = lastTarget.transform.position;
            }

            switch (currentMagic)
            {
                case 0:
                    // At fixedAge 0.325 of 0.65, t is 0.5 and EaseInOut gives 0.5. Times 0.2 that
                    // is 0.1, and with moveSpeedStat 7 it adds 0.7 to root motion that tick.
                    var currentSpeed = curve.Evaluate(fixedAge / duration) * fireSpeed;
                    characterMotor.rootMotion += direction * (currentSpeed * moveSpeedStat);
                    // Recomputed each tick because the facing follows the aim.
                    overlapAttack.forceVector = characterDirection.forward * 2200;

                    if (isAuthority && fixedAge <= fireDuration)
                    {
                        // Only the authority runs hit detection, on every tick up to fireDuration.
                        overlapAttack.Fire();
                    }
                    break;
                case 1:
                    // Blizzaga
                    if (isCasting && cast)
                    {
                        cast = false;
                        // This overload also applies recoil and bloom on every peer, but spawns
                        // only on the authority.
                        FireProjectile(Prefabs.blizzardProjectile, DamageType.SlowOnHit, blizzDamage);

                        AkSoundEngine.PostEvent(Sounds.Play_Sora_Blizzard_Fire, gameObject);
                    }
                    break;
                case 2:
                    // Thundaga
                    if (isCasting && cast)
                    {
                        cast = false;
                        if (isAuthority)
                        {
                            // The authority deals the damage with no falloff, a 1s stun and a
                            // 12-unit radius at position. The hit effect below plays locally on
                            // every peer.
                            new BlastAttack()
                            {
                                attacker = gameObject,
                                baseDamage = damageStat * thunderDamage,
                                baseForce = 800,
                                crit = RollCrit(),
                                damageType = DamageType.Stun1s,
                                falloffModel = BlastAttack.FalloffModel.None,
                                procCoefficient = 1f,
                                radius = thunderRadius,
                                position = position,
                                attackerFiltering = AttackerFiltering.NeverHitSelf,
                                teamIndex = teamComponent.teamIndex
                            }.Fire();
                        }
                        EffectManager.SimpleEffect(Prefabs.thunderHitEffect, position, Quaternion.identity, false);
                    }
                    break;
                case 3:
                    // Watera
                    if (isCasting && cast)
                    {
                        cast = false;
                        FireProjectile(Prefabs.waterProjectile, DamageType.Generic, waterDamage);
                    }
                    break;
                case 4:
                    // Aeroga
                    if (isCasting && cast)
                    {
                        cast = false;
                        // Uses the position overload: it spawns at the target position with
                        // identity rotation and no force or recoil.
                        FireProjectile(Prefabs.aeroDotZone, position, aeroDamage);
                    }
                    break;
                case 5:
                    // Reflega
                    if (cast)
                    {
                        cast = false;
                    }
                    // Runs every tick for the whole 0.85s, so projectiles that come into range
                    // later in the cast are turned too.
                    Reflect();
                    break;
                case 6:
                    // Magnega
                    if (isCasting && cast)
                    {
                        cast = false;
                        // Spawned 2.5 units above the core and 2.5 units along the aim. The damage
                        // argument is left at its default 0, giving the projectile 0 damage.
                        FireProjectile(Prefabs.magnetProjectile, characterBody.corePosition + Vector3.up * 2.5f + GetAimRay().direction*2.5f);
                    }
                    break;
                case 7:
                    // Curaga
                    if (isCasting && cast)
                    {
                        cast = false;
                        EffectManager.SimpleMuzzleFlash(Prefabs.cureEffect, gameObject, "base", false);
                        if (NetworkServer.active)
                        {
                            // Only the server applies the heal. The effect above plays on every
                            // peer.
                            healthComponent.Heal(healthComponent.fullHealth * cureCost, default(ProcChainMask), true);
                        }
                        AllyHeal(healthComponent.fullHealth * cureCost / 2);
                    }
                    break;
            }

            // Calling SmallHop with 0 whenever the body moves downward keeps the caster from
            // falling during the spell.
            if (characterMotor.velocity.y < 0)
            {
                SmallHop(characterMotor, 0);
            }

            // Only the authority changes state. Other peers follow the state machine.
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        /// <summary>
        /// Searches from the feet using the radius set in OnEnter. It keeps only the caster's own
        /// team, one hurtbox per entity and nearest first, and skips the caster itself. Effects
        /// play on every peer, but the heal is applied on the server only.
        /// </summary>
        private void AllyHeal(float healValue)
        {
            search.origin = characterBody.footPosition;
            TeamMask teamMask = default(TeamMask);
            teamMask.AddTeam(characterBody.teamComponent.teamIndex);
            foreach (HurtBox hurtBox in search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(teamMask).OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                if (hurtBox.healthComponent != healthComponent)
                {
                    EffectManager.SimpleEffect(Prefabs.cureEffect, hurtBox.healthComponent.transform.position, Quaternion.identity, false);
                    if (NetworkServer.active)
                    {
                        hurtBox.healthComponent.Heal(healValue, default(ProcChainMask), true);
                    }
                }
            }
        }

        private void Knockback()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            search.origin = characterBody.footPosition;
            TeamMask teamMask = default(TeamMask);
            teamMask.AddTeam(characterBody.teamComponent.teamIndex);
            foreach (HurtBox hurtBox in search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(teamMask).OrderCandidatesByDistance().FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                if (hurtBox.healthComponent != healthComponent && hurtBox.healthComponent.body)
                {
                    float mass = 0;

                    RigidbodyMotor rigidbodyMotor = hurtBox.healthComponent.body.GetComponent<RigidbodyMotor>();
                    if (hurtBox.healthComponent.body.characterMotor)
                    {
                        mass = hurtBox.healthComponent.body.characterMotor.mass;
                    }
                    else if (this.rigidbodyMotor)
                    {
                        mass = this.rigidbodyMotor.mass;
                    }

                    hurtBox.healthComponent.TakeDamageForce((hurtBox.healthComponent.body.footPosition - characterBody.footPosition).normalized * mass * 22, true, false);
                }
            }
        }

        /// <summary>
        /// Turns enemy projectiles near the caster back on their owners. The first pass picks
        /// deletable projectiles of another team within reflectRadius of the core into a separate
        /// list. The second pass then changes ownership and team on that fixed snapshot rather than
        /// on the tracker list.
        /// </summary>
        private void Reflect()
        {
            TeamIndex teamIndex = teamComponent.teamIndex;

            List<ProjectileController> instancesList = InstanceTracker.GetInstancesList<ProjectileController>();
            List<ProjectileController> entityList = new List<ProjectileController>();
            int i = 0;
            int instancesCount = instancesList.Count;
            while (i < instancesCount)
            {
                ProjectileController proj = instancesList[i];
                if (!proj.cannotBeDeleted && proj.teamFilter.teamIndex != teamIndex && Vector3.Distance(proj.transform.position, characterBody.corePosition) <= reflectRadius)
                {
                    entityList.Add(proj);
                }
                i++;
            }

            int y = 0;
            int count = entityList.Count;
            while (y < count)
            {
                var proj = entityList[y];
                // Unity's null check skips entries destroyed since they were collected.
                if (proj)
                {
                    if (!proj.owner)
                    {
                        // A projectile with no owner has nothing to be sent back at, so it is
                        // destroyed instead.
                        Destroy(proj.gameObject);
                        y++;
                        continue;
                    }

                    var body = proj.owner.GetComponent<CharacterBody>();
                    var targetComp = proj.GetComponent<ProjectileTargetComponent>();
                    if (targetComp)
                    {
                        // Homing projectiles are retargeted to the owner's core transform, or to
                        // the owner's transform when there is no CharacterBody.
                        targetComp.target = body ? body.coreTransform : proj.owner.transform;
                    }
                    proj.transform.forward = proj.owner.transform.position - proj.transform.position;

                    // Collisions with the old owner are re-enabled before ownership moves, and
                    // then ignored for the caster. The projectile can then hit its former owner
                    // but not Sora.
                    proj.IgnoreCollisionsWithOwner(false);
                    proj.owner = gameObject;
                    proj.IgnoreCollisionsWithOwner(true);

                    TeamFilter team = proj.GetComponent<TeamFilter>();
                    if (team)
                    {
                        team.teamIndex = teamIndex;
                    }

                    ProjectileDamage dmg = proj.GetComponent<ProjectileDamage>();
                    if (dmg)
                    {
                        dmg.damageType |= DamageType.Stun1s;
                    }

                    Rigidbody rb = proj.GetComponent<Rigidbody>();
                    if (rb)
                    {
                        // Velocity is zeroed so the projectile's own movement restarts along the
                        // new forward direction.
                        rb.velocity = Vector3.zero;
                    }

                    ProjectileSimple simp = proj.GetComponent<ProjectileSimple>();
                    if (simp && !proj.GetComponent<ProjectileSteerTowardTarget>())
                    {
                        // Steering projectiles are left at their own speed. For others, a desired
                        // speed of 40 becomes 60.
                        simp.SetForwardSpeed(simp.desiredForwardSpeed * 1.5f);
                    }

                    MissileController missile = proj.GetComponent<MissileController>();
                    if (missile)
                    {
                        missile.maxVelocity *= 1.5f;
                    }

                    EffectManager.SimpleEffect(Prefabs.reflectProc, proj.transform.position, Quaternion.identity, false);
                }
                y++;
            }
        }

        /// <summary>
        /// Spawns at a given position with identity rotation and no force, on the authority only.
        /// Damage is the body's damage times the multiplier, which defaults to 0.
        /// </summary>
        private void FireProjectile(GameObject projectilePrefab, Vector3 firePosition, float damage = 0)
        {
            if (isAuthority)
            {
                FireProjectileInfo info = new FireProjectileInfo()
                {
                    crit = base.RollCrit(),
                    damage = base.characterBody.damage * damage,
                    damageColorIndex = DamageColorIndex.Default,
                    force = 0,
                    owner = base.gameObject,
                    position = firePosition,
                    procChainMask = default(ProcChainMask),
                    projectilePrefab = projectilePrefab,
                    rotation = Quaternion.identity,
                    useSpeedOverride = false,
                    target = null
                };
                ProjectileManager.instance.FireProjectile(info);
            }
        }

        /// <summary>
        /// Recoil and spread bloom apply on every peer; spawning is authority-only. With recoil 3,
        /// vertical kick ranges from -7.5 to -8.25 and horizontal from -2.25 to 2.25. The shot aims
        /// from the aim origin toward lockedTarget when present, otherwise along the aim.
        /// </summary>
        private void FireProjectile(GameObject projectilePrefab, DamageType damageTypeOverride, float damage, float speedOverride = 0)
        {
            float recoil = 3;
            AddRecoil(-2.5f * recoil, -2.75f * recoil, -.75f * recoil, .75f * recoil);

            characterBody.AddSpreadBloom(behaviour.spreadBloom);

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                Vector3 direction = lockedTarget ? (lockedTarget.transform.position - aimRay.origin).normalized : aimRay.direction;
                FireProjectileInfo info = new FireProjectileInfo()
                {
                    crit = RollCrit(),
                    damage = characterBody.damage * damage,
                    damageTypeOverride = damageTypeOverride,
                    damageColorIndex = DamageColorIndex.Default,
                    force = 1500,
                    owner = gameObject,
                    position = aimRay.origin,
                    procChainMask = default(ProcChainMask),
                    projectilePrefab = projectilePrefab,
                    rotation = Quaternion.LookRotation(direction),
                    useSpeedOverride = false,
                    target = null
                };
                ProjectileManager.instance.FireProjectile(info);
            }
        }

        /// <summary>
        /// Carries the spell index so peers without authority run the same branch.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(currentMagic);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            currentMagic = reader.ReadByte();
        }

        /// <summary>
        /// Only interrupts of PrioritySkill or higher can cut a cast short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}

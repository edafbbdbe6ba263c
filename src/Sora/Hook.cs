/*
 * Registers two game hooks that add combat effects tied to the SoraBehaviour component. When a
 * character dies, a kill by a Sora attacker with certain damage-type values either grants MP
 * through an RPC or spawns an MP orb that flies to the killer. Before any damage is applied, a
 * victim with the reflect buff sends a copy of the hit back to its attacker, has the incoming hit
 * rejected, and shoves nearby attackers away. Hooks should run once, since each call subscribes
 * both handlers again.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Sora
{
    internal class Hook
    {
        internal static void Hooks()
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            RoR2.GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
        }

        private static void GlobalEventManager_onCharacterDeathGlobal(RoR2.DamageReport damageReport)
        {
            if (damageReport.damageInfo != null)
            {
                if (damageReport.damageInfo.attacker)
                {
                    var chara = damageReport.damageInfo.attacker.GetComponent<SoraBehaviour>();
                    // The damage type is compared with ==, so only a hit whose type is exactly
                    // CrippleOnHit counts. It is reset to Generic before 0.07 MP is granted.
                    if (chara && damageReport.damageInfo.damageType == RoR2.DamageType.CrippleOnHit)
                    {
                        damageReport.damageInfo.damageType = RoR2.DamageType.Generic;
                        chara.CallRpcAddMP(0.07f);
                    }
                    // This needs exactly the Stun1s and AOE flags together. Either flag alone, or
                    // any extra flag, does not spawn an orb.
                    if (damageReport.victim && damageReport.attackerBody && chara && damageReport.damageInfo.damageType == (RoR2.DamageType.Stun1s | RoR2.DamageType.AOE))
                    {
                        // The orb takes the killer's team and gravitates to the killer's core
                        // transform. NetworkServer.Spawn then replicates it to clients.
                        GameObject mp = GameObject.Instantiate(Prefabs.mpOrb, damageReport.victim.transform.position, UnityEngine.Random.rotation);
                        mp.GetComponent<RoR2.TeamFilter>().teamIndex = damageReport.attackerBody.teamComponent.teamIndex;
                        mp.GetComponentInChildren<RoR2.GravitatePickup>().gravitateTarget = damageReport.attackerBody.coreTransform;
                        NetworkServer.Spawn(mp);
                    }
                }
            }
        }

        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, RoR2.HealthComponent self, RoR2.DamageInfo damageInfo)
        {
            if (self.body)
            {
                if (damageInfo.attacker)
                {
                    var att = damageInfo.attacker.GetComponent<RoR2.CharacterBody>();
                    if (att && att.healthComponent && self.body.HasBuff(Prefabs.reflect))
                    {
                        // The reflected copy keeps the amount and proc data, rerolls crit from the
                        // victim, adds Stun1s, and names the victim as attacker. Its force gains a
                        // unit vector pointing from the attacker toward the victim.
                        RoR2.DamageInfo reflectedDamage = new RoR2.DamageInfo
                        {
                            position = att.corePosition,
                            damage = damageInfo.damage,
                            crit = self.body.RollCrit(),
                            rejected = false,
                            canRejectForce = damageInfo.canRejectForce,
                            force = damageInfo.force + (self.body.corePosition - att.corePosition).normalized,
                            attacker = self.gameObject,
                            procCoefficient = damageInfo.procCoefficient,
                            damageColorIndex = damageInfo.damageColorIndex,
                            damageType = damageInfo.damageType | RoR2.DamageType.Stun1s,
                            procChainMask = damageInfo.procChainMask
                        };
                        att.healthComponent.TakeDamage(reflectedDamage);
                        // This is set before orig runs at the end, so orig processes the original
                        // hit as rejected.
                        damageInfo.rejected = true;
                        RoR2.EffectManager.SimpleEffect(Prefabs.reflectProc, self.body.corePosition, Quaternion.identity, true);
                        // Knockback applies only when the two foot positions are within 6 units.
                        // Without a character or rigidbody motor, mass stays 0 and there is no
                        // push. With mass 100, the push is 2200 along the victim-to-attacker
                        // direction.
                        if (Vector3.Distance(self.body.footPosition, att.footPosition) <= 6)
                        {
                            float mass = 0;
                            var rigidbodyMotor = att.GetComponent<RoR2.RigidbodyMotor>();
                            if (att.characterMotor)
                                mass = att.characterMotor.mass;
                            else if (rigidbodyMotor)
                                mass = rigidbodyMotor.mass;

                            att.healthComponent.TakeDamageForce((att.footPosition - self.body.footPosition).normalized * mass * 22, true, false);
                        }
                    }
                    var chara = damageInfo.attacker.GetComponent<SoraBehaviour>();
                    // Only a hit from a Sora in recovery whose type is exactly
                    // BypassOneShotProtection qualifies. The target must also lack a
                    // characterMotor.
                    if (chara && chara.inRecovery && damageInfo.damageType == RoR2.DamageType.BypassOneShotProtection && !self.body.characterMotor)
                    {
                        damageInfo.force = Vector3.zero;
                        // On a coin flip, the target is stunned for 0.5 seconds.
                        if (RoR2.RoR2Application.rng.nextBool)
                            RoR2.SetStateOnHurt.SetStunOnObject(self.gameObject, 0.5f);
                    }
                }
            }
            // orig runs in every case, so all the changes above apply to the normal damage path.
            orig(self, damageInfo);
        }
    }
}

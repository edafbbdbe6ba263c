// Stand-in for the game's projectiles: the manager that spawns them and the components that make
// them fly, hit, explode, linger as damage zones and show their ghosts.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public bool useSpeedOverride;
        public float speedOverride;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageType? damageTypeOverride;
    }

    public class ProjectileManager
    {
        private static ProjectileManager created;
        public static ProjectileManager instance => created ?? (created = new ProjectileManager());

        public void FireProjectile(FireProjectileInfo info)
        {
            var prefab = info.projectilePrefab;
            if (!prefab) return;
            // The copy is made inactive so owner, team and damage are in place before its Awake.
            bool wasActive = prefab.activeSelf;
            GameObject projectile;
            prefab.SetActive(false);
            try { projectile = Object.Instantiate(prefab, info.position, info.rotation); }
            finally { prefab.SetActive(wasActive); }

            var controller = projectile.GetComponent<ProjectileController>();
            if (controller) { controller.owner = info.owner; controller.procChainMask = info.procChainMask; }
            var teamFilter = projectile.GetComponent<TeamFilter>();
            var ownerTeam = info.owner ? info.owner.GetComponent<TeamComponent>() : null;
            if (teamFilter) teamFilter.teamIndex = ownerTeam ? ownerTeam.teamIndex : TeamIndex.None;
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.crit = info.crit;
                damage.force = info.force;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            var simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
            var targetComponent = projectile.GetComponent<ProjectileTargetComponent>();
            if (targetComponent && info.target) targetComponent.target = info.target.transform;
            projectile.SetActive(wasActive);
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public string startSound = "";
        public GameObject owner;
        public bool cannotBeDeleted;
        public ProcChainMask procChainMask;

        /// <summary>The ghost spawned on Start.</summary>
        public ProjectileGhostController ghost { get; private set; }
        /// <summary>Whether the projectile passes through its owner (recorded only).</summary>
        public bool ignoresOwner { get; private set; }

        public TeamFilter teamFilter => GetComponent<TeamFilter>();

        private void OnEnable() => InstanceTracker.Add(this);
        private void OnDisable() => InstanceTracker.Remove(this);

        private void Start()
        {
            if (ghostPrefab)
            {
                var instance = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = instance.GetComponent<ProjectileGhostController>() ?? instance.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
            if (!string.IsNullOrEmpty(startSound)) AkSoundEngine.PostEvent(startSound, gameObject);
        }

        public void IgnoreCollisionsWithOwner(bool shouldIgnore) => ignoresOwner = shouldIgnore;

        private void OnDestroy() { if (ghost) Destroy(ghost.gameObject); }
    }

    /// <summary>The projectile's visible model: follows authorityTransform, and goes when it goes.</summary>
    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        /// <summary>Seconds a projectile flies when the prefab sets no lifetime.</summary>
        public const float DefaultLifetime = 5f;

        public float desiredForwardSpeed;
        public float lifetime = DefaultLifetime;
        private float age;

        /// <summary>From now on the projectile flies at this speed.</summary>
        public void SetForwardSpeed(float speed)
        {
            desiredForwardSpeed = speed;
            Move();
        }

        private void FixedUpdate()
        {
            Move();
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }

        private void Move()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb && !rb.isKinematic) rb.velocity = transform.forward * desiredForwardSpeed;
            else transform.position += transform.forward * (desiredForwardSpeed * Time.fixedDeltaTime);
        }
    }

    internal static class ProjectileParts
    {
        internal static TeamIndex Team(Component c)
        {
            var filter = c.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }
        internal static GameObject Owner(Component c)
        {
            var controller = c.GetComponent<ProjectileController>();
            return controller ? controller.owner : null;
        }
        /// <summary>Fires the projectile's overlap attack with its damage, read every step: a reflected projectile changes owner, team and damage type in flight.</summary>
        internal static bool Fire(Component c, OverlapAttack attack, GameObject effect, float procCoefficient, float damageCoefficient)
        {
            var damage = c.GetComponent<ProjectileDamage>();
            attack.attacker = Owner(c);
            attack.inflictor = c.gameObject;
            attack.teamIndex = Team(c);
            attack.hitBoxGroup = Group(c);
            attack.hitEffectPrefab = effect;
            attack.procCoefficient = procCoefficient;
            attack.damage = damage ? damage.damage * damageCoefficient : 0f;
            attack.isCrit = damage && damage.crit;
            attack.damageType = damage ? damage.damageType : DamageType.Generic;
            attack.damageColorIndex = damage ? damage.damageColorIndex : DamageColorIndex.Default;
            attack.forceVector = c.transform.forward * (damage ? damage.force : 0f);
            return attack.Fire();
        }

        internal static HitBoxGroup Group(Component c) => c.GetComponent<HitBoxGroup>() ?? c.GetComponentInChildren<HitBoxGroup>(true);
    }

    /// <summary>Hits each enemy inside its boxes once over the projectile's life, passing through.</summary>
    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f;
        public GameObject impactEffect;
        public float overlapProcCoefficient = 1f;
        public UnityEvent onServerHit = new UnityEvent();

        private OverlapAttack attack;

        private void FixedUpdate()
        {
            if (attack == null) attack = new OverlapAttack();
            if (ProjectileParts.Fire(this, attack, impactEffect, overlapProcCoefficient, damageCoefficient)) onServerHit?.Invoke();
        }
    }

    /// <summary>Blasts blastRadius when an enemy comes within contact or when its life ends.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        /// <summary>How close (beyond the hurtbox collider's extent) an enemy must come to set it off.</summary>
        public const float ContactDistance = 1.5f;
        /// <summary>Fuse when neither the prefab nor a ProjectileSimple sets one.</summary>
        public const float DefaultLifetime = 5f;

        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public GameObject impactEffect;
        public float lifetime = DefaultLifetime;

        private float age;
        private bool exploded;

        private void FixedUpdate()
        {
            if (exploded) return;
            age += Time.fixedDeltaTime;
            var simple = GetComponent<ProjectileSimple>();
            float life = simple ? simple.lifetime : lifetime;
            if (age >= life || Touching()) Explode();
        }

        private bool Touching()
        {
            var owner = ProjectileParts.Owner(this);
            var team = ProjectileParts.Team(this);
            Vector3 position = transform.position;
            return HurtBox.Live().Any(h =>
            {
                if (!h.healthComponent.alive || !HurtBox.CanHit(h.healthComponent, owner, team, AttackerFiltering.NeverHitSelf)) return false;
                var collider = h.GetComponent<Collider>();
                float reach = ContactDistance + (collider ? collider.worldExtent : 0f);
                return (h.transform.position - position).sqrMagnitude <= reach * reach;
            });
        }

        private void Explode()
        {
            exploded = true;
            var damage = GetComponent<ProjectileDamage>();
            new BlastAttack
            {
                attacker = ProjectileParts.Owner(this),
                inflictor = gameObject,
                teamIndex = ProjectileParts.Team(this),
                baseDamage = damage ? damage.damage * blastDamageCoefficient : 0f,
                baseForce = damage ? damage.force : 0f,
                crit = damage && damage.crit,
                damageType = damage ? damage.damageType : DamageType.Generic,
                radius = blastRadius,
                position = transform.position,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
            if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, transform.position, -transform.forward, true);
            Destroy(gameObject);
        }
    }

    /// <summary>Hits enemies inside its boxes at a steady rate until its lifetime ends.</summary>
    public class ProjectileDotZone : MonoBehaviour
    {
        /// <summary>Overlap checks per second when the prefab sets none.</summary>
        public const float DefaultFireFrequency = 5f;
        /// <summary>Hit-list resets per second (each enemy can be hit again) when the prefab sets none.</summary>
        public const float DefaultResetFrequency = 5f;
        /// <summary>Seconds the zone lasts when the prefab sets none.</summary>
        public const float DefaultLifetime = 5f;

        public float lifetime = DefaultLifetime;
        public float fireFrequency = DefaultFireFrequency;
        /// <summary>0 or less: the hit list resets on every check.</summary>
        public float resetFrequency = DefaultResetFrequency;
        public float damageCoefficient = 1f;
        public float overlapProcCoefficient = 1f;
        public GameObject impactEffect;
        public string soundLoopString = "";
        public string soundLoopStopString = "";
        public UnityEvent onEnd = new UnityEvent();

        private OverlapAttack attack;
        private float age, fireTimer, lastReset;
        private bool looping;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundLoopString)) AkSoundEngine.PostEvent(soundLoopString, gameObject);
            looping = true;
        }

        private void FixedUpdate()
        {
            float step = Time.fixedDeltaTime;
            age += step;
            // Half a step of slack keeps the float sum of steps from adding a hit at the end.
            if (age >= lifetime - step / 2f)
            {
                onEnd?.Invoke();
                StopLoop();
                Destroy(gameObject);
                return;
            }
            fireTimer -= step;
            if (fireTimer <= 0f)
            {
                fireTimer = Mathf.Max(0f, fireTimer + (fireFrequency > 0f ? 1f / fireFrequency : step));
                // A fresh attack forgets whom it hit, so enemies still inside are hit again.
                if (attack == null || resetFrequency <= 0f || age - lastReset >= 1f / resetFrequency - step / 2f)
                {
                    attack = new OverlapAttack();
                    lastReset = age;
                }
                Fire();
            }
        }

        private void Fire() => ProjectileParts.Fire(this, attack, impactEffect, overlapProcCoefficient, damageCoefficient);

        private void StopLoop()
        {
            if (!looping) return;
            looping = false;
            if (!string.IsNullOrEmpty(soundLoopStopString)) AkSoundEngine.PostEvent(soundLoopStopString, gameObject);
        }

        private void OnDestroy() => StopLoop();
    }

    public class ProjectileTargetComponent : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>Marks a projectile that steers toward its target.</summary>
    public class ProjectileSteerTowardTarget : MonoBehaviour { }

    public class MissileController : MonoBehaviour
    {
        public float maxVelocity;
    }
}

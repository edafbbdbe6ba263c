// Stand-in for the game's combat: damage, health, hurtboxes and hitboxes, melee and blast attacks,
// teams, effects and the small world components (radial force, pickups, timers).
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    /// <summary>
    /// Damage comes from OverlapAttack and BlastAttack, which scan the shared list of enabled
    /// hurtboxes kept by HurtBox.OnEnable and OnDisable and filter victims through HurtBox.CanHit.
    /// They then call HealthComponent.TakeDamage, which runs every hook registered on
    /// On.RoR2.HealthComponent.TakeDamage around the core damage step. On a killing hit, that step
    /// raises the global death event and starts a timer that destroys the body after DeathSeconds.
    /// EffectManager spawns only prefabs listed in Catalogs.effects and records each spawn in its
    /// spawned list.
    /// </summary>
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        SlowOnHit = 8,
        IgniteOnHit = 16,
        Stun1s = 32,
        BypassOneShotProtection = 64,
        CrippleOnHit = 262144,
        AOE = 524288,
    }

    public enum DamageColorIndex { Default }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public bool rejected;
        public bool canRejectForce = true;
    }

    public class DamageReport
    {
        public HealthComponent victim;
        public CharacterBody victimBody;
        public BodyIndex victimBodyIndex = BodyIndex.None;
        public TeamIndex victimTeamIndex = TeamIndex.None;
        public CharacterMaster victimMaster;
        public GameObject attacker;
        public CharacterBody attackerBody;
        public CharacterMaster attackerMaster;
        public DamageInfo damageInfo;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            victimBody = victim.body;
            if (victimBody)
            {
                victimBodyIndex = victimBody.bodyIndex;
                victimMaster = victimBody.master;
                if (victimBody.teamComponent) victimTeamIndex = victimBody.teamComponent.teamIndex;
            }
            attacker = damageInfo.attacker;
            if (attacker) attackerBody = attacker.GetComponent<CharacterBody>();
            if (attackerBody) attackerMaster = attackerBody.master;
        }
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        internal static void RaiseCharacterDeath(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        /// <summary>How long a dead body stays (not alive, hurtboxes still there) before it is destroyed.</summary>
        public const float DeathSeconds = 1f;
        /// <summary>A critical hit deals this many times the damage.</summary>
        public const float CritMultiplier = 2f;
        /// <summary>Health of a body whose data sets none.</summary>
        public const float DefaultHealth = 100f;

        public float health = DefaultHealth;
        public float shield;
        public float barrier;
        public float magnetiCharge;
        public bool dontShowHealthbar;
        public float globalDeathEventChanceCoefficient = 1f;
        public CharacterBody body;

        /// <summary>The damage dealt by the last hit taken, after crit, and its damage type.</summary>
        public float LastHitDamage { get; private set; }
        public DamageType LastHitDamageType { get; private set; }

        private float fullHealthWithoutBody;
        private bool dying;
        private float deathTimer;

        public float fullHealth => body ? body.maxHealth : fullHealthWithoutBody;
        public bool alive => health > 0f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            fullHealthWithoutBody = health;
        }

        public void TakeDamage(DamageInfo damageInfo) =>
            global::On.RoR2.HealthComponent.Run(this, damageInfo, (self, info) => self.TakeDamageUnhooked(info));

        private void TakeDamageUnhooked(DamageInfo damageInfo)
        {
            if (damageInfo == null || damageInfo.rejected || !alive) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            // Armor is not applied here, unlike the game's TakeDamage, which scales incoming
            // damage down by the victim body's armor. One-shot protection is also missing, so the
            // BypassOneShotProtection flag has no effect in this stub.
            float dealt = damageInfo.crit ? damageInfo.damage * CritMultiplier : damageInfo.damage;
            LastHitDamage = dealt;
            LastHitDamageType = damageInfo.damageType;
            // Barrier, then shield, then health take the damage.
            float left = dealt;
            float fromBarrier = Mathf.Min(barrier, left); barrier -= fromBarrier; left -= fromBarrier;
            float fromShield = Mathf.Min(shield, left); shield -= fromShield; left -= fromShield;
            health = Mathf.Max(0f, health - left);
            if (damageInfo.force != Vector3.zero) TakeDamageForce(damageInfo.force);
            if (alive && (damageInfo.damageType & DamageType.Stun1s) != 0) SetStateOnHurt.SetStunOnObject(gameObject, 1f);
            if (!alive)
            {
                dying = true;
                deathTimer = 0f;
                GlobalEventManager.RaiseCharacterDeath(new DamageReport(damageInfo, this));
            }
        }

        private void FixedUpdate()
        {
            if (!dying) return;
            deathTimer += Time.fixedDeltaTime;
            if (deathTimer >= DeathSeconds)
            {
                dying = false;
                Destroy(body ? body.gameObject : gameObject);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Max(before, Mathf.Min(fullHealth, health + amount));
            return health - before;
        }

        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            CharacterMotor characterMotor = body ? body.characterMotor : GetComponent<CharacterMotor>();
            if (characterMotor) { characterMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision); return; }
            var rigidbodyMotor = body ? body.GetComponent<RigidbodyMotor>() : GetComponent<RigidbodyMotor>();
            if (rigidbodyMotor) rigidbodyMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }

        /// <summary>The live enabled hurtboxes: what attacks and searches look over.</summary>
        private static readonly List<HurtBox> enabledList = new List<HurtBox>();

        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;

        public TeamIndex teamIndex =>
            healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;

        private void OnEnable() { if (!enabledList.Contains(this)) enabledList.Add(this); }
        private void OnDisable() => enabledList.Remove(this);

        /// <summary>A snapshot of the live enabled hurtboxes that belong to a health component.</summary>
        internal static HurtBox[] Live() => enabledList.Where(h => h && h.healthComponent && h.gameObject.activeInHierarchy).ToArray();

        /// <summary>Whether an attack of this team, from this attacker, may hit this entity.</summary>
        internal static bool CanHit(HealthComponent victim, GameObject attacker, TeamIndex teamIndex, AttackerFiltering filtering)
        {
            bool self = attacker && victim.gameObject == attacker;
            if (self) return filtering == AttackerFiltering.AlwaysHitSelf || filtering == AttackerFiltering.AlwaysHit;
            if (filtering == AttackerFiltering.AlwaysHit) return true;
            var team = victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamIndex.None;
            return team != teamIndex || team == TeamIndex.None;
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    /// <summary>A box: the transform's world position and rotation, with lossyScale as its size.</summary>
    public class HitBox : MonoBehaviour
    {
        internal bool Contains(Vector3 point)
        {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            var size = transform.lossyScale;
            return Mathf.Abs(local.x) <= Mathf.Abs(size.x) / 2f && Mathf.Abs(local.y) <= Mathf.Abs(size.y) / 2f && Mathf.Abs(local.z) <= Mathf.Abs(size.z) / 2f;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName = "";
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public float damage;
        public float procCoefficient = 1f;
        public GameObject hitEffectPrefab;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public AttackerFiltering attackerFiltering;

        /// <summary>Entities already hit by this attack: each is hit once.</summary>
        private readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null) return false;
            var boxes = hitBoxGroup.hitBoxes.Where(b => b && b.gameObject.activeInHierarchy).ToArray();
            bool any = false;
            foreach (var hurtBox in HurtBox.Live())
            {
                var victim = hurtBox.healthComponent;
                if (hit.Contains(victim) || !victim.alive || !HurtBox.CanHit(victim, attacker, teamIndex, attackerFiltering)) continue;
                Vector3 point = hurtBox.transform.position;
                if (!boxes.Any(b => b.Contains(point))) continue;
                hit.Add(victim);
                hitResults?.Add(hurtBox);
                any = true;
                Vector3 away = attacker ? (point - attacker.transform.position).normalized : Vector3.zero;
                victim.TakeDamage(new DamageInfo
                {
                    damage = damage, crit = isCrit, attacker = attacker, inflictor = inflictor, position = point,
                    force = forceVector + away * pushAwayForce, procCoefficient = procCoefficient,
                    damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                });
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, point, away == Vector3.zero ? Vector3.up : -away, true);
            }
            return any;
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }

        /// <summary>SweetSpot: full damage inside this fraction of the radius...</summary>
        public const float SweetSpotFraction = 0.25f;
        /// <summary>...and this fraction of it beyond.</summary>
        public const float SweetSpotOutside = 0.5f;

        public GameObject attacker;
        public GameObject inflictor;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public float procCoefficient = 1f;
        public float radius;
        public Vector3 position;
        public AttackerFiltering attackerFiltering;
        public TeamIndex teamIndex = TeamIndex.None;

        public Result Fire()
        {
            // Each entity is hit once, through its hurtbox nearest the centre.
            var nearest = new Dictionary<HealthComponent, (HurtBox box, float distance)>();
            foreach (var hurtBox in HurtBox.Live())
            {
                // Measured to the hurtbox collider's surface, as ProjectileImpactExplosion's contact is.
                var collider = hurtBox.GetComponent<Collider>();
                float d = Mathf.Max(0f, Vector3.Distance(hurtBox.transform.position, position) - (collider ? collider.worldExtent : 0f));
                if (d > radius) continue;
                var victim = hurtBox.healthComponent;
                if (!nearest.TryGetValue(victim, out var best) || d < best.distance) nearest[victim] = (hurtBox, d);
            }
            var result = new Result();
            foreach (var pair in nearest)
            {
                var victim = pair.Key;
                if (!victim || !victim.alive || !HurtBox.CanHit(victim, attacker, teamIndex, attackerFiltering)) continue;
                float d = pair.Value.distance;
                float falloff = falloffModel == FalloffModel.Linear ? Mathf.Clamp01(1f - d / radius)
                    : falloffModel == FalloffModel.SweetSpot ? (d <= radius * SweetSpotFraction ? 1f : SweetSpotOutside) : 1f;
                Vector3 point = pair.Value.box.transform.position;
                victim.TakeDamage(new DamageInfo
                {
                    damage = baseDamage * falloff, crit = crit, attacker = attacker, inflictor = inflictor, position = point,
                    force = (point - position).normalized * (baseForce * falloff) + bonusForce,
                    procCoefficient = procCoefficient, damageType = damageType,
                });
                result.hitCount++;
            }
            return result;
        }
    }

    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void }

    public struct TeamMask
    {
        private int bits;
        private const int TeamCount = 5;

        public void AddTeam(TeamIndex team) { if (team >= 0) bits |= 1 << (int)team; }
        public bool HasTeam(TeamIndex team) => team >= 0 && (bits & (1 << (int)team)) != 0;

        public static TeamMask all => new TeamMask { bits = (1 << TeamCount) - 1 };
        public static TeamMask none => new TeamMask();

        /// <summary>Every team but this one and Neutral.</summary>
        public static TeamMask GetUnprotectedTeams(TeamIndex team)
        {
            var mask = new TeamMask();
            for (var t = TeamIndex.Neutral; (int)t < TeamCount; t++)
                if (t != team && t != TeamIndex.Neutral) mask.AddTeam(t);
            return mask;
        }
        public static TeamMask GetEnemyTeams(TeamIndex team) => GetUnprotectedTeams(team);
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 12 };
        public static readonly LayerIndex fakeActor = new LayerIndex { intVal = 13 };
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName = "";
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
    }

    public static class EffectManager
    {
        /// <summary>Every effect spawned, in order: the prefab's name and where.</summary>
        public static readonly List<(string name, Vector3 position)> spawned = new List<(string name, Vector3 position)>();

        /// <summary>
        /// The transmit argument is ignored in this stub, and every effect spawns only locally. In
        /// the game, a transmitted effect is also sent to clients over the network.
        /// </summary>
        public static void SimpleEffect(GameObject prefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Spawn(prefab, position, rotation, null);

        public static void SimpleImpactEffect(GameObject prefab, Vector3 position, Vector3 normal, bool transmit) =>
            Spawn(prefab, position, normal == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(normal), null);

        public static void SimpleMuzzleFlash(GameObject prefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            Transform muzzle = obj.transform;
            var modelLocator = obj.GetComponent<ModelLocator>();
            if (modelLocator && modelLocator.modelTransform)
            {
                var childLocator = modelLocator.modelTransform.GetComponent<ChildLocator>();
                var child = childLocator ? childLocator.FindChild(muzzleName) : null;
                if (child) muzzle = child;
            }
            Spawn(prefab, muzzle.position, muzzle.rotation, muzzle);
        }

        private static void Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform reference)
        {
            if (!prefab) return;
            if (!Catalogs.effects.Any(d => d.prefab == prefab))
            {
                Debug.LogWarning("EffectManager: effect not registered: " + prefab.name);
                return;
            }
            var component = prefab.GetComponent<EffectComponent>();
            var instance = component && component.parentToReferencedTransform && reference
                ? Object.Instantiate(prefab, position, rotation, reference)
                : Object.Instantiate(prefab, position, rotation);
            spawned.Add((prefab.name, position));
            if (component && !string.IsNullOrEmpty(component.soundName)) AkSoundEngine.PostEvent(component.soundName, instance);
        }
    }

    public static class InstanceTracker
    {
        private static class Store<T> { internal static readonly List<T> list = new List<T>(); }

        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => Store<T>.list;
        public static void Add<T>(T instance) where T : MonoBehaviour { if (!Store<T>.list.Contains(instance)) Store<T>.list.Add(instance); }
        public static void Remove<T>(T instance) where T : MonoBehaviour => Store<T>.list.Remove(instance);
    }

    /// <summary>Pushes (positive forceMagnitude) or pulls (negative) enemy bodies within radius each step.</summary>
    public class RadialForce : MonoBehaviour
    {
        public float radius;
        public float forceMagnitude;
        public float forceCoefficientAtEdge;

        private void FixedUpdate()
        {
            var filter = GetComponent<TeamFilter>();
            var team = filter ? filter.teamIndex : TeamIndex.None;
            Vector3 center = transform.position;
            foreach (var victim in HurtBox.Live().Select(h => h.healthComponent).Distinct())
            {
                if (!victim.alive || !victim.body || !HurtBox.CanHit(victim, null, team, AttackerFiltering.Default)) continue;
                Vector3 offset = victim.body.corePosition - center;
                float d = offset.magnitude;
                if (d > radius || d == 0f) continue;
                float coefficient = Mathf.Lerp(1f, forceCoefficientAtEdge, d / radius);
                victim.TakeDamageForce(offset / d * (forceMagnitude * coefficient * Time.fixedDeltaTime), true, false);
            }
        }
    }

    /// <summary>Moves its root toward gravitateTarget, speeding up to maxSpeed.</summary>
    public class GravitatePickup : MonoBehaviour
    {
        /// <summary>Speed gained per second when the prefab sets none.</summary>
        public const float DefaultAcceleration = 20f;
        /// <summary>Top speed when the prefab sets none.</summary>
        public const float DefaultMaxSpeed = 30f;

        public Transform gravitateTarget;
        public float acceleration = DefaultAcceleration;
        public float maxSpeed = DefaultMaxSpeed;

        private Vector3 velocity;

        private void FixedUpdate()
        {
            if (!gravitateTarget) return;
            Transform root = transform.root;
            var rb = root.GetComponent<Rigidbody>();
            if (rb && !rb.isKinematic) velocity = rb.velocity;
            Vector3 toward = (gravitateTarget.position - root.position).normalized;
            velocity = Vector3.ClampMagnitude(velocity + toward * acceleration * Time.fixedDeltaTime, maxSpeed);
            if (rb && !rb.isKinematic) rb.velocity = velocity;
            else root.position += velocity * Time.fixedDeltaTime;
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    /// <summary>Sits on the heal pack; the plug-in destroys it on its orb.</summary>
    public class HealthPickup : MonoBehaviour { }
}

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();

        /// <summary>The last hook added is the outermost.</summary>
        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage original)
        {
            orig_TakeDamage chain = original;
            foreach (var hook in hooks.ToArray())
            {
                var inner = chain;
                chain = (s, d) => hook(inner, s, d);
            }
            chain(self, damageInfo);
        }
    }
}

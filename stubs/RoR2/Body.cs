// Stand-in for the game's characters (namespace RoR2): bodies and their stats and buffs, motion,
// the input bank, model parts, masters, inventories, items, skins and the small shared helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace KinematicCharacterController
{
    public interface ICharacterController { }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController;
        [NonSerialized] public bool ungroundRequested;
        [NonSerialized] public int collidableLayer;
        public void ForceUnground() => ungroundRequested = true;
        /// <summary>
        /// This stores the object's own layer number. Kinematic Character Controller instead builds
        /// a mask of the layers this object collides with.
        /// </summary>
        public void RebuildCollidableLayers() => collidableLayer = gameObject.layer;
    }
}

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
    }

    public struct ItemCountPair
    {
        public ItemDef itemDef;
        public int count;
    }

    /// <summary>The base game's content, made by the game when it builds its catalogs.</summary>
    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef BoostHp, BoostDamage, LunarSpecialReplacement, Syringe;
        }
        public static class Buffs
        {
            public static BuffDef HiddenInvincibility, Slow50;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4 }

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState;
        public float mainRootSpeed;
        public float baseMaxHealth = 100, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7, levelMoveSpeed, baseAcceleration = 80, baseJumpPower = 15, levelJumpPower;
        public float baseDamage = 12, levelDamage, baseAttackSpeed = 1, levelAttackSpeed, baseCrit = 1, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;
        public bool wasLucky, hideCrosshair, isChampion;
        public Transform aimOriginTransform;
        public Transform coreTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab;
        public GameObject currentVehicle;
        public uint skinIndex;
        public Color bodyColor = Color.white;
        public BodyIndex bodyIndex = BodyIndex.None;
        /// <summary>The level that the stats scale from.</summary>
        public float level = 1;
        [NonSerialized] public CharacterMaster master;
        [NonSerialized] public float spreadBloomAngle;
        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        /// <summary>
        /// Stats here come from base and level values alone, for example 100 + 30 × (3 − 1) = 160
        /// at level 3. The game's body also folds items and buffs into its stats when it
        /// recalculates them.
        /// </summary>
        private float Stat(float b, float l) => b + l * (level - 1);
        public float maxHealth => Stat(baseMaxHealth, levelMaxHealth);
        public float damage => Stat(baseDamage, levelDamage);
        public float attackSpeed => Stat(baseAttackSpeed, levelAttackSpeed);
        public float moveSpeed => Stat(baseMoveSpeed, levelMoveSpeed);
        public float crit => Stat(baseCrit, levelCrit);
        public float armor => Stat(baseArmor, levelArmor);
        public float jumpPower => Stat(baseJumpPower, levelJumpPower);
        public float acceleration => baseAcceleration;
        public int maxJumpCount => baseJumpCount;

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public IEnumerable<BuffDef> activeBuffs => buffs.Where(b => b.Value > 0).Select(b => b.Key);

        private void Awake()
        {
            if (!coreTransform) coreTransform = transform;
            // A body spawns at full health.
            var h = healthComponent;
            if (h) h.health = maxHealth;
        }

        private void Start()
        {
            var skins = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ModelSkinController>() : null;
            if (skins) skins.ApplySkin((int)skinIndex);
        }

        public bool HasBuff(BuffDef buff) => buff != null && buffs.TryGetValue(buff, out var n) && n > 0;
        public int GetBuffCount(BuffDef buff) => buff != null && buffs.TryGetValue(buff, out var n) ? n : 0;
        public void AddBuff(BuffDef buff)
        {
            if (buff == null) return;
            buffs[buff] = buff.canStack ? GetBuffCount(buff) + 1 : 1;
        }
        public void RemoveBuff(BuffDef buff)
        {
            if (buff != null && GetBuffCount(buff) > 0) buffs[buff] = buff.canStack ? GetBuffCount(buff) - 1 : 0;
        }
        public bool RollCrit() => Util.CheckRoll(crit);
        public void AddSpreadBloom(float value) => spreadBloomAngle += value;
    }

    /// <summary>Moves its body by velocity and the step's root motion, with gravity, standing on the ground at y = 0.</summary>
    public class CharacterMotor : MonoBehaviour, ICharacterController
    {
        /// <summary>Downward acceleration of a body in the air, units per second squared.</summary>
        public const float Gravity = -30f;

        public float walkSpeedPenaltyCoefficient = 1f;
        public CharacterDirection characterDirection;
        public bool muteWalkMotion;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public bool generateParametersOnAwake = true;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] public Vector3 rootMotion;
        [NonSerialized] public Vector3 moveDirection;
        [NonSerialized] public int jumpCount;
        private bool grounded = true;
        public bool isGrounded => grounded;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0) return;
            if (force.y > 0) Motor.ForceUnground();
            velocity += force / mass;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        private void FixedUpdate()
        {
            var body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            var kcm = Motor;
            bool unground = kcm && kcm.ungroundRequested;
            if (kcm) kcm.ungroundRequested = false;
            if (!grounded || unground) velocity.y += Gravity * dt;
            if (!disableAirControlUntilCollision)
            {
                Vector3 target = moveDirection * (body ? body.moveSpeed : 0f);
                float accel = (body ? body.acceleration : 80f) * (grounded ? 1f : airControl) * dt;
                var flat = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), new Vector3(target.x, 0, target.z), accel);
                velocity = new Vector3(flat.x, velocity.y, flat.z);
            }
            var pos = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            bool wasGrounded = grounded;
            if (pos.y <= 0f && !unground && velocity.y <= 0f)
            {
                pos.y = 0f;
                velocity.y = 0f;
                grounded = true;
                jumpCount = 0;
                disableAirControlUntilCollision = false;
                if (!wasGrounded)
                {
                    var sfx = GetComponent<SfxLocator>();
                    if (sfx && !string.IsNullOrEmpty(sfx.landingSound)) AkSoundEngine.PostEvent(sfx.landingSound, gameObject);
                }
            }
            else
            {
                grounded = false;
                // Ungrounding lifts a body off the ground, never into it.
                if (pos.y < 0f) { pos.y = 0f; velocity.y = Mathf.Max(velocity.y, 0f); }
            }
            transform.position = Separate(pos);
        }

        /// <summary>Bodies do not pass through each other, unless this one is on the fakeActor layer.</summary>
        private Vector3 Separate(Vector3 pos)
        {
            var own = GetComponent<CapsuleCollider>();
            var kcm = Motor;
            if (!own || (kcm && kcm.collidableLayer == LayerIndex.fakeActor.intVal)) return pos;
            foreach (var other in Host.Engine.roots.ToArray())
            {
                var c = other.GetComponent<CapsuleCollider>();
                if (other == gameObject || !c || c.isTrigger || !other.GetComponent<CharacterBody>() || other.layer == LayerIndex.fakeActor.intVal) continue;
                var o = other.transform.position;
                var d = new Vector3(pos.x - o.x, 0, pos.z - o.z);
                float min = own.radius + c.radius;
                if (Mathf.Abs(pos.y - o.y) > (own.height + c.height) / 2 || d.magnitude >= min) continue;
                if (d.sqrMagnitude < 1e-6f) d = -transform.forward;
                pos = new Vector3(o.x, pos.y, o.z) + d.normalized * min;
            }
            return pos;
        }
    }

    /// <summary>Moves a flying body (no gravity) toward its move vector through its Rigidbody.</summary>
    public class RigidbodyMotor : MonoBehaviour
    {
        /// <summary>How fast a flying body's speed follows its move vector, per second.</summary>
        public const float Responsiveness = 4f;
        public float mass = 100f;
        public Rigidbody rigid;
        [NonSerialized] public Vector3 moveVector;

        private void Awake() { if (!rigid) rigid = GetComponent<Rigidbody>(); }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (rigid && mass > 0) rigid.velocity += force / mass;
        }

        private void FixedUpdate()
        {
            if (rigid) rigid.velocity = Vector3.MoveTowards(rigid.velocity, moveVector, Responsiveness * Time.fixedDeltaTime * Mathf.Max(1f, rigid.velocity.magnitude));
        }
    }

    /// <summary>Turns its target toward the move vector at turnSpeed degrees per second.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public Transform overrideAnimatorForwardTransform;
        public Animator modelAnimator;
        public RootMotionAccumulator rootMotionAccumulator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;
        private float yaw;
        public Vector3 forward => Quaternion.Euler(0, yaw, 0) * Vector3.forward;

        private void FixedUpdate()
        {
            var flat = new Vector3(moveVector.x, 0, moveVector.z);
            if (flat.sqrMagnitude > 0.0001f)
            {
                float want = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                float delta = ((want - yaw) % 360f + 540f) % 360f - 180f;
                yaw += Mathf.Clamp(delta, -turnSpeed * Time.fixedDeltaTime, turnSpeed * Time.fixedDeltaTime);
            }
            if (targetTransform) targetTransform.rotation = Quaternion.Euler(0, yaw, 0);
        }
    }

    public class RootMotionAccumulator : MonoBehaviour { }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, interact;
        public Vector3 moveVector;
        [NonSerialized] public Vector3 aimDirection = Vector3.forward;
        public Vector3 aimOrigin { get { var b = GetComponent<CharacterBody>(); return b ? b.aimOrigin : transform.position; } }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    public class TemporaryOverlay : MonoBehaviour { }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlay> temporaryOverlays = new List<TemporaryOverlay>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        /// <summary>Puts the skin's materials on the renderers of the model it is applied to.</summary>
        public void Apply(GameObject modelObject)
        {
            // Only renderer materials are applied here. The game's skins also replace meshes and
            // turn child objects on or off.
            var model = modelObject.GetComponent<CharacterModel>();
            if (!model) return;
            for (int i = 0; i < rendererInfos.Length && i < model.baseRendererInfos.Length; i++)
            {
                model.baseRendererInfos[i].defaultMaterial = rendererInfos[i].defaultMaterial;
                var r = model.baseRendererInfos[i].renderer;
                if (r) r.sharedMaterial = rendererInfos[i].defaultMaterial;
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        [NonSerialized] public int currentSkinIndex = -1;
        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) skinIndex = 0;
            if (skins.Length == 0) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
        }
    }

    public class CharacterCameraParams : ScriptableObject { }
    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
    }
    public class Interactor : MonoBehaviour { public float maxInteractionDistance; }
    public class InteractionDriver : MonoBehaviour { public bool highlightInteractor; }
    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    /// <summary>Posts its footstep sound at a steady pace while its body walks on the ground.</summary>
    public class FootstepHandler : MonoBehaviour
    {
        /// <summary>Seconds between two footsteps.</summary>
        public const float StepInterval = 0.35f;
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
        private float stopwatch;

        private void FixedUpdate()
        {
            var motor = GetComponentInParent<CharacterMotor>();
            // Steps here come from a fixed timer while the body moves on the ground. In the game,
            // footsteps are triggered by animation events on the model.
            if (!motor || !motor.isGrounded || new Vector3(motor.velocity.x, 0, motor.velocity.z).magnitude < 0.5f) { stopwatch = 0; return; }
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch < StepInterval) return;
            stopwatch = 0;
            if (!string.IsNullOrEmpty(baseFootstepString)) AkSoundEngine.PostEvent(baseFootstepString, motor.gameObject);
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
    }

    /// <summary>Holds a body stunned: its Body machine runs a stun state for the time given.</summary>
    public class SetStateOnHurt : MonoBehaviour
    {
        public static void SetStunOnObject(GameObject target, float duration)
        {
            // Any object with a machine named Body is stunned here. The game stuns a target only
            // through its own SetStateOnHurt component, so an object without that component is not
            // stunned.
            var machine = EntityStateMachine.FindByCustomName(target, "Body");
            if (machine) machine.SetState(new StunState { duration = duration });
        }
        public static bool IsStunned(GameObject target) => EntityStateMachine.FindByCustomName(target, "Body")?.state is StunState;
    }

    public class PlayerCharacterMasterController : MonoBehaviour { }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        [NonSerialized] public GameObject bodyInstanceObject;
        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        /// <summary>Spawns a live body from bodyPrefab at the given place, on this master's team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation, uint skinIndex = 0)
        {
            var obj = Object.Instantiate(bodyPrefab, position, rotation);
            var body = obj.GetComponent<CharacterBody>();
            body.master = this;
            body.skinIndex = skinIndex;
            var team = obj.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            bodyInstanceObject = obj;
            return body;
        }
    }

    public class Inventory : MonoBehaviour
    {
        public static event Action<Inventory, ItemIndex, int> onServerItemGiven;
        private readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public IReadOnlyDictionary<ItemIndex, int> itemStacks => items;
        public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out var n) ? n : 0;
        public int GetItemCount(ItemDef def) => def ? GetItemCount(def.itemIndex) : 0;
        public void GiveItem(ItemDef def, int count = 1) { if (def) GiveItem(def.itemIndex, count); }
        public void GiveItem(ItemIndex index, int count = 1)
        {
            // A negative count is ignored here, whereas the game's GiveItem removes that many
            // items.
            if (count <= 0) return;
            items[index] = GetItemCount(index) + count;
            onServerItemGiven?.Invoke(this, index, count);
        }
    }

    public static class BodyCatalog
    {
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = Host.Catalogs.bodies.FindIndex(b => b.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }
        public static GameObject FindBodyPrefab(string bodyName) => Host.Catalogs.bodies.FirstOrDefault(b => b.name == bodyName);
    }

    public static class ItemCatalog
    {
        public static ItemDef GetItemDef(ItemIndex index) => (int)index >= 0 && (int)index < Host.Catalogs.items.Count ? Host.Catalogs.items[(int)index] : null;
        public static ItemIndex FindItemIndex(string name) => Host.Catalogs.items.FirstOrDefault(i => i.name == name)?.itemIndex ?? ItemIndex.None;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SystemInitializerAttribute : Attribute
    {
        public Type[] dependencies;
        public SystemInitializerAttribute(params Type[] dependencies) { this.dependencies = dependencies; }
    }

    /// <summary>xoroshiro128+ seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        private ulong s0, s1;
        public Xoroshiro128Plus(ulong seed)
        {
            ulong SplitMix() { seed += 0x9E3779B97F4A7C15UL; ulong z = seed; z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL; z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL; return z ^ (z >> 31); }
            s0 = SplitMix(); s1 = SplitMix();
        }
        public ulong Next()
        {
            ulong a = s0, b = s1, result = a + b;
            b ^= a;
            s0 = ((a << 24) | (a >> 40)) ^ b ^ (b << 16);
            s1 = (b << 37) | (b >> 27);
            return result;
        }
        public bool nextBool => (Next() >> 63) == 1;
        public float nextNormalizedFloat => (Next() >> 40) / (float)(1UL << 24);
        public int RangeInt(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(Next() % (ulong)(maxExclusive - minInclusive));
        public float RangeFloat(float min, float max) => min + (max - min) * nextNormalizedFloat;
    }

    public static class RoR2Application
    {
        /// <summary>The game's random generator; the game seeds it when it starts.</summary>
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0);
    }

    public static class PauseManager { public static bool isPaused; }

    public static class Util
    {
        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax) =>
            outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);
        public static Vector2 Vector3XZToVector2XY(Vector3 v) => new Vector2(v.x, v.z);
        /// <summary>The game runs as host, so every networked object has effective authority here.</summary>
        public static bool HasEffectiveAuthority(GameObject obj) => obj;
        /// <summary>True with the given percent chance, drawn from the game's generator.</summary>
        public static bool CheckRoll(float percentChance) => percentChance > 0 && RoR2Application.rng.RangeFloat(0, 100) < percentChance;
    }

    public class NetworkUser : MonoBehaviour
    {
        [NonSerialized] public Rewired.Player inputPlayer;
        [NonSerialized] public CharacterMaster master;
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
        /// <summary>The achievements and unlockables this user has earned.</summary>
        public readonly List<string> earnedAchievements = new List<string>(), unlockables = new List<string>();
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> readOnlyLocalUsersList = new List<LocalUser>();
        public static LocalUser GetFirstLocalUser() => readOnlyLocalUsersList.FirstOrDefault();
    }

    public class CameraRigController : MonoBehaviour
    {
        public static readonly List<CameraRigController> readOnlyInstancesList = new List<CameraRigController>();
        [NonSerialized] public GameObject target;
        [NonSerialized] public bool hasOverride;
        private void OnEnable() => readOnlyInstancesList.Add(this);
        private void OnDisable() => readOnlyInstancesList.Remove(this);
    }

    /// <summary>Shows a live copy of its prefab at targetTransform while active.</summary>
    public class Indicator
    {
        public static readonly List<Indicator> instances = new List<Indicator>();
        public readonly GameObject owner;
        public readonly GameObject visualizerPrefab;
        public GameObject visualizerInstance { get; private set; }
        public Transform targetTransform;
        private bool isActive;

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.owner = owner; this.visualizerPrefab = visualizerPrefab;
        }

        public bool active
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (value) instances.Add(this);
                else { instances.Remove(this); if (visualizerInstance) Object.Destroy(visualizerInstance); visualizerInstance = null; }
            }
        }

        /// <summary>Places every active indicator's visual at its target (the game does this each frame).</summary>
        public static void UpdateAll()
        {
            foreach (var i in instances.ToArray())
            {
                if (!i.owner) { i.active = false; continue; }
                if (!i.visualizerInstance && i.visualizerPrefab) i.visualizerInstance = Object.Instantiate(i.visualizerPrefab);
                if (!i.visualizerInstance) continue;
                i.visualizerInstance.SetActive(i.targetTransform);
                if (i.targetTransform) i.visualizerInstance.transform.position = i.targetTransform.position;
            }
        }
    }
}

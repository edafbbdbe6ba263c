// Stand-in for the game's entity states (namespace EntityStates) and its state machine: the base
// states the plug-in's states derive from, and the host figures of the base-game states it reads.
using System;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;
        public SerializableEntityStateType(Type stateType) { typeName = stateType?.AssemblyQualifiedName; }
        public Type stateType => string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>The game runs as host, so every state has authority.</summary>
        public bool isAuthority => true;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected RigidbodyMotor rigidbodyMotor => GetComponent<RigidbodyMotor>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();
        protected SfxLocator sfxLocator => GetComponent<SfxLocator>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();
        protected static void Destroy(Object obj) => Object.Destroy(obj);
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() { var m = GetModelTransform(); return m ? m.GetComponent<Animator>() : null; }

        protected void PlayAnimation(string layerName, string animationStateName)
        {
            var a = GetModelAnimator();
            if (a) a.PlayWithRate(animationStateName, a.GetLayerIndex(layerName), null);
        }
        /// <summary>Plays the state so that its clip lasts duration: the rate parameter holds 1 / duration.</summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            var a = GetModelAnimator();
            if (!a) return;
            a.SetFloat(playbackRateParam, duration > 0 ? 1f / duration : 0f);
            a.PlayWithRate(animationStateName, a.GetLayerIndex(layerName), playbackRateParam);
        }
        /// <summary>
        /// crossfadeDuration is ignored, so the state starts playing at once. Unity's crossfade
        /// instead blends from the current state over the given time.
        /// </summary>
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) =>
            PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
    }

    public class BaseState : EntityState
    {
        public struct HitStopCachedState
        {
            public Vector3 characterVelocity;
            public string playbackName;
            public float playbackRate;
        }

        /// <summary>
        /// These stats are read live from the body on each access, so a change during a state shows
        /// at once. The game's BaseState copies them from the body once in OnEnter. With no body,
        /// damage and move speed give 0 and attack speed gives 1.
        /// </summary>
        protected float damageStat => characterBody ? characterBody.damage : 0f;
        protected float attackSpeedStat => characterBody ? characterBody.attackSpeed : 1f;
        protected float moveSpeedStat => characterBody ? characterBody.moveSpeed : 0f;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter() { base.OnEnter(); }
        protected bool RollCrit() => characterBody && characterBody.RollCrit();
        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        protected TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;

        /// <summary>Lifts the body off the ground with at least the given upward speed.</summary>
        protected static void SmallHop(CharacterMotor motor, float smallHopVelocity)
        {
            if (!motor) return;
            motor.Motor.ForceUnground();
            motor.velocity = new Vector3(motor.velocity.x, Mathf.Max(motor.velocity.y, smallHopVelocity), motor.velocity.z);
        }

        protected OverlapAttack InitMeleeOverlap(float damageCoefficient, GameObject hitEffectPrefab, Transform modelTransform, string hitboxGroupName) =>
            new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                hitEffectPrefab = hitEffectPrefab,
                isCrit = RollCrit(),
                hitBoxGroup = modelTransform ? modelTransform.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == hitboxGroupName) : null
            };

        protected HitStopCachedState CreateHitStopCachedState(CharacterMotor motor, Animator animator, string playbackRateAnimationParameter)
        {
            var state = new HitStopCachedState { playbackName = playbackRateAnimationParameter };
            if (motor) state.characterVelocity = motor.velocity;
            if (animator) state.playbackRate = animator.GetFloat(playbackRateAnimationParameter);
            return state;
        }

        protected void ConsumeHitStopCachedState(HitStopCachedState state, CharacterMotor motor, Animator animator)
        {
            if (motor) motor.velocity = state.characterVelocity;
            if (animator) animator.SetFloat(state.playbackName, state.playbackRate);
        }

        /// <summary>
        /// Only the two maxima are added to the recoil, and both minima are ignored. The game's
        /// BaseState picks random values between each minimum and maximum and passes them through
        /// CameraTargetParams.AddRecoil.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
            var p = GetComponent<CameraTargetParams>();
            if (p) p.recoil += new Vector2(horizontalMax, verticalMax);
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    /// <summary>An idle state: the Weapon machine's main state.</summary>
    public class Idle : EntityState { }

    /// <summary>Moves the body from its input bank, jumps, and starts the skills whose keys are held.</summary>
    public class GenericCharacterMain : BaseState
    {
        protected Animator modelAnimator;
        private bool jumpInputReceived;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inputBank) jumpInputReceived = inputBank.jump.justPressed;
            HandleMovements();
            PerformInputs();
        }

        public virtual void HandleMovements()
        {
            if (!inputBank) return;
            if (characterDirection && inputBank.moveVector != Vector3.zero) characterDirection.moveVector = inputBank.moveVector;
            if (characterMotor)
            {
                characterMotor.moveDirection = inputBank.moveVector;
                if (jumpInputReceived && characterBody && characterMotor.jumpCount < characterBody.maxJumpCount)
                {
                    characterMotor.Motor.ForceUnground();
                    characterMotor.velocity = new Vector3(characterMotor.velocity.x, characterBody.jumpPower, characterMotor.velocity.z);
                    characterMotor.jumpCount++;
                }
            }
            if (rigidbodyMotor) rigidbodyMotor.moveVector = inputBank.moveVector * (characterBody ? characterBody.moveSpeed : 0f);
            jumpInputReceived = false;
        }

        protected virtual void PerformInputs()
        {
            if (!isAuthority || !inputBank || !skillLocator) return;
            Handle(skillLocator.primary, inputBank.skill1);
            Handle(skillLocator.secondary, inputBank.skill2);
            Handle(skillLocator.utility, inputBank.skill3);
            Handle(skillLocator.special, inputBank.skill4);
        }

        private static void Handle(GenericSkill slot, InputBankTest.ButtonState button)
        {
            if (!slot || !slot.skillDef) return;
            if (slot.skillDef.mustKeyPress ? button.justPressed : button.down) slot.ExecuteIfReady();
        }
    }

    public class GenericCharacterDeath : BaseState { }

    /// <summary>Holds the body still for the stun's duration.</summary>
    public class StunState : BaseState
    {
        public float duration;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
        /// <summary>
        /// The game's StunState also plays a stun animation and shows a stun effect, which this
        /// stub leaves out. Here it only stops movement until duration ends.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace EntityStates.Merc
{
    /// <summary>Host figures of the base-game melee combo that the plug-in's attack reads.</summary>
    public class GroundLight : BaseState
    {
        /// <summary>Knockback of a swing.</summary>
        public static float forceMagnitude = 400f;
        /// <summary>Length of the hit pause when a swing lands.</summary>
        public static float hitPauseDuration = 0.1f;
        /// <summary>A combo swing's length, before the plug-in's own scaling.</summary>
        public static float baseComboAttackDuration = 0.6f;
        /// <summary>The finisher's length, before the plug-in's own scaling.</summary>
        public static float baseFinisherAttackDuration = 1f;
        /// <summary>The closing window in which the next swing may be chained.</summary>
        public static float baseEarlyExitDuration = 0.3f;
    }
}

namespace EntityStates.Mage
{
    /// <summary>Host figures of the base-game hover that the plug-in's fall slowing reads.</summary>
    public class JetpackOn : BaseState
    {
        /// <summary>The downward speed a hover eases toward.</summary>
        public static float hoverVelocity = -1f;
        /// <summary>How fast a hover reaches that speed, per second.</summary>
        public static float hoverAcceleration = 60f;
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        private EntityState nextState;

        private void Awake()
        {
            var t = initialStateType.stateType ?? mainStateType.stateType;
            SetState(t != null ? (EntityState)Activator.CreateInstance(t) : new Idle());
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            newState.outer = this;
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(mainStateType.stateType != null ? (EntityState)Activator.CreateInstance(mainStateType.stateType) : new Idle());
        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state)?.GetMinimumInterruptPriority() <= priority;
        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newNextState);
            return true;
        }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        private void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        private void OnDestroy() => state?.OnExit();

        public static EntityStateMachine FindByCustomName(GameObject obj, string name) =>
            obj.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == name);
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }
}

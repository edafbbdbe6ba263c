// Stand-in for the game's skills (RoR2.Skills): skill defs, families, the skill slot on a body
// with its stock and recharge, and the body's skill locator.
using System;
using System.Linq;
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class BaseSkillInstanceData { }

    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1;
        public float baseRechargeInterval = 1f;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true, isCombatSkill = true, mustKeyPress, cancelSprintingOnActivation = true;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public int rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public Sprite icon;
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual bool CanExecute(GenericSkill skillSlot) => IsReady(skillSlot);
        public virtual bool IsReady(GenericSkill skillSlot) =>
            skillSlot.stock >= requiredStock && skillSlot.stateMachine && skillSlot.stateMachine.CanInterruptState(interruptPriority);
        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = (EntityState)Activator.CreateInstance(activationState.stateType);
            if (state is BaseSkillState s) s.activatorSkillSlot = skillSlot;
            return state;
        }
        /// <summary>
        /// This stub only sets the next state and takes stock. The game's version also stops the
        /// body sprinting when cancelSprintingOnActivation is set, and tells the body that a skill
        /// was used.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.stock -= stockToConsume;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    using RoR2.Skills;

    /// <summary>A skill slot: takes its family's default skill when its body goes live, keeps stock and recharge.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public string skillName;
        [NonSerialized] public SkillDef skillDef;
        [NonSerialized] public BaseSkillInstanceData skillInstanceData;
        [NonSerialized] public int stock;
        [NonSerialized] public float rechargeStopwatch;

        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        /// <summary>
        /// Only the def's base stock counts here. In the game, extra stock the body gets from items
        /// is added on top.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public Sprite icon => skillDef ? skillDef.icon : null;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
        public float cooldownRemaining => skillDef && stock < maxStock ? Mathf.Max(0, skillDef.baseRechargeInterval - rechargeStopwatch) : 0f;

        private void Awake()
        {
            skillDef = defaultSkillDef;
            if (!skillDef) return;
            skillInstanceData = skillDef.OnAssigned(this);
            stock = maxStock;
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void RunRecharge(float dt)
        {
            // The recharge runs on the def's base interval as it stands. The game shortens it by
            // the body's cooldown reductions.
            if (!skillDef || stock >= maxStock) return;
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                rechargeStopwatch = 0;
                stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
            }
        }

        private void FixedUpdate()
        {
            if (!skillDef) return;
            // With beginSkillCooldownOnSkillEnd the recharge waits while the skill's own state runs.
            var m = stateMachine;
            if (skillDef.beginSkillCooldownOnSkillEnd && m && m.state != null && m.state.GetType() == skillDef.activationState.stateType) return;
            RunRecharge(Time.fixedDeltaTime);
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }
}

/*
 * Decides whether Sora's skills may start, using components cached per skill slot. OnAssigned
 * stores the slot's InputBankTest, SkillLocator and SoraBehaviour in an InstanceData. IsExecutable
 * reads them back to apply Sora-specific rules. CanExecute and IsReady each combine those rules
 * with the base SkillDef checks.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Bindings;
using UnityEngine.SocialPlatforms;

namespace Sora
{
    internal class SoraSkillDef : SkillDef
    {
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            // The cached components are read back by IsExecutable on every check, so the slot must
            // have gone through OnAssigned first.
            InstanceData instanceData = new InstanceData
            {
                inputBank = skillSlot.GetComponent<InputBankTest>(),
                skillLocator = skillSlot.GetComponent<SkillLocator>(),
                behaviour = skillSlot.GetComponent<SoraBehaviour>()
            };
            return instanceData;
        }

        internal static bool IsExecutable([NotNull] GenericSkill skillSlot)
        {
            // The cast only succeeds because OnAssigned returned this private InstanceData type
            // for the slot.
            InstanceData instanceData = (InstanceData)skillSlot.skillInstanceData;
            SoraBehaviour behaviour = instanceData.behaviour;
            InputBankTest inputBank = instanceData.inputBank;
            SkillLocator skillLocator = instanceData.skillLocator;
            if (skillSlot == skillLocator.primary)
            {
                // While in recovery, the primary skips the distance test, but it still yields
                // whenever another skill's key is held and that skill is ready.
                if (behaviour.inRecovery)
                {
                    return behaviour.canExecute && !(inputBank.skill2.down && skillLocator.secondary.IsReady()) && !(inputBank.skill3.down && skillLocator.utility.IsReady()) && !(inputBank.skill4.down && skillLocator.special.IsReady());
                }
                // Without a target or a body there is no distance to measure, so the primary is
                // refused.
                if (!behaviour.target || !behaviour.body)
                {
                    return false;
                }
                else
                {
                    return behaviour.canExecute && Vector3.Distance(behaviour.target.transform.position, behaviour.body.corePosition) <= behaviour.minCloseDistance && !(inputBank.skill2.down && skillLocator.secondary.IsReady()) && !(inputBank.skill3.down && skillLocator.utility.IsReady()) && !(inputBank.skill4.down && skillLocator.special.IsReady());
                }
            }else if (skillSlot == skillLocator.special)
            {
                if (behaviour.inRecovery)
                {
                    return false;
                }
                int currentMagic = behaviour.currentMagic;
                // The cost is looked up by the selected spell index. For example, mpValue 30
                // against a cost of 40 gives haveMana false.
                bool haveMana = behaviour.mpValue >= behaviour.magicCosts[currentMagic];
                // Spells 2 and 4 are aimed at the target's position, so they also need a target.
                if (currentMagic == 2 || currentMagic == 4)
                {
                    return behaviour.target != null && behaviour.canExecute && haveMana;
                }
                else if (currentMagic == 7)
                {
                    // Spell 7 skips the mana test and needs only canExecute.
                    return behaviour.canExecute;
                }
                return behaviour.canExecute && haveMana;
            }
            return behaviour.canExecute;
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot)
        {
            // The Sora rules are checked before the base check here. In IsReady the base check
            // runs first and short-circuits.
            return IsExecutable(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && IsExecutable(skillSlot);
        }

        private class InstanceData : BaseSkillInstanceData
        {
            public InputBankTest inputBank;

            public SkillLocator skillLocator;

            public SoraBehaviour behaviour;
        }
    }
}

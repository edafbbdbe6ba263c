/*
 * In base form this state swaps the primary, secondary and utility skills for the valour, wisdom
 * and master form-change skills for as long as it runs. Entered in any other form, it calls ToBase
 * on the ManaHandler instead and sets no overrides.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using Sora;

namespace EntityStates.SoraStates
{
	public class DriveMenu : BaseSkillState
	{
		private ManaHandler manaHandler;
		public override void OnEnter()
		{
			manaHandler = GetComponent<ManaHandler>();
			if (manaHandler.currentForm == ManaHandler.Formchange.BaseForm)
			{
				skillLocator.primary.SetSkillOverride(this, Sora.Sora.valourFormChange, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.secondary.SetSkillOverride(this, Sora.Sora.wisdomFormChange, GenericSkill.SkillOverridePriority.Replacement);
				skillLocator.utility.SetSkillOverride(this, Sora.Sora.masterFormChange, GenericSkill.SkillOverridePriority.Replacement);
			}
			else
			{
				manaHandler.ToBase();
			}
		}

		public override void FixedUpdate()
		{
			if (manaHandler.currentForm == ManaHandler.Formchange.BaseForm)
			{
				// Base ticking happens only while the character is in base form.
				base.FixedUpdate();
			}
		}

		public override void OnExit()
		{
			// Each unset uses the same source, skill and priority as its SetSkillOverride, so only
			// the overrides this state added are removed.
			skillLocator.primary.UnsetSkillOverride(this, Sora.Sora.valourFormChange, GenericSkill.SkillOverridePriority.Replacement);
			skillLocator.secondary.UnsetSkillOverride(this, Sora.Sora.wisdomFormChange, GenericSkill.SkillOverridePriority.Replacement);
			skillLocator.utility.UnsetSkillOverride(this, Sora.Sora.masterFormChange, GenericSkill.SkillOverridePriority.Replacement);
			base.OnExit();
		}
	}
}

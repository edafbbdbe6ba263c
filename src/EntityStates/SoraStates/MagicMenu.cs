/*
 * Outside valour form, this state rebinds the four skill slots to the skills found by the names
 * Fire, Blizzard, Thunder and Magnet. The originals are saved on entry and restored on exit. In
 * valour form the slots are left unchanged.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace EntityStates.SoraStates
{
	public class MagicMenu : BaseSkillState
	{
		private GenericSkill originalPrimarySkill;
		private GenericSkill originalSecondarySkill;
		private GenericSkill originalUtilitySkill;
		private GenericSkill originalSpecialSkill;
		private ManaHandler manaHandler;
		public override void OnEnter()
		{
			// The originals are saved before any swap, so OnExit restores correct slots even when
			// no swap happened.
			this.originalPrimarySkill = base.skillLocator.primary;
			this.originalSecondarySkill = base.skillLocator.secondary;
			this.originalUtilitySkill = base.skillLocator.utility;
			this.originalSpecialSkill = base.skillLocator.special;
			this.manaHandler = GetComponent<ManaHandler>();
			if (manaHandler.currentForm != ManaHandler.Formchange.ValourForm)
			{
				base.skillLocator.primary = base.skillLocator.FindSkill("Fire");
				base.skillLocator.secondary = base.skillLocator.FindSkill("Blizzard");
				base.skillLocator.utility = base.skillLocator.FindSkill("Thunder");
				base.skillLocator.special = base.skillLocator.FindSkill("Magnet");
			}
		}

		public override void FixedUpdate()
		{
			if (manaHandler.currentForm != ManaHandler.Formchange.ValourForm)
			{
				// Base ticking is skipped in valour form. Nothing in this class ends the state
				// itself.
				base.FixedUpdate();
			}
		}

		public override void OnExit()
		{
			base.skillLocator.primary = this.originalPrimarySkill;
			base.skillLocator.secondary = this.originalSecondarySkill;
			base.skillLocator.utility = this.originalUtilitySkill;
			base.skillLocator.special = this.originalSpecialSkill;
			base.OnExit();
		}
	}
}

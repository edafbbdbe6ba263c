/*
 * A three-stage fire spell. On entry it spends mana and picks a duration, animations, sound, an
 * optional timed buff, an optional forward lunge and four timed sphere hits, based on form, combo
 * stage and whether the model is grounded. FixedUpdate steers toward the lock-on target, applies
 * the lunge or holds the body still, and fires each stored hit once when fixedAge passes its
 * timer. Near the end it lets the authority chain into Fire, Blizzard or Thunder at the next
 * stage. The SphereSetup and MoveSetup fields are the only link between OnEnter and FixedUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using EntityStates;
using EntityStates.Merc;

namespace EntityStates.SoraStates
{
	public class Fire : BaseSkillState
	{
		/// <summary>
		/// Mana spent on each cast that starts while ManaHandler.manaState is true.
		/// </summary>
		public static float cost = 10f;
		/// <summary>
		/// Chaining opens this many seconds before duration ends. The base-form grounded buff also
		/// lasts duration minus this, e.g. 1 − 0.1 = 0.9 s.
		/// </summary>
		public float earlyExitDuration = 0.1f;
		private GameObject FiragaEffect;
		private ManaHandler manaHandler;
		public float duration;
		public float stopwatch;
		private Animator animator;
		private bool grounded;
		/// <summary>
		/// Attack speed multiplier applied to every sphere damage and proc coefficient. With attack
		/// speed 1.5, a coefficient of 2 becomes 3.
		/// </summary>
		private float ASCM;
		private Vector3 initialForwardDirection;
		/// <summary>
		/// Stage of the three-hit chain. It is serialized so that remote copies choose the same
		/// branch in OnEnter.
		/// </summary>
		public enum ComboState
		{
			Combo1,
			Combo2,
			Combo3
		}
		public ComboState comboState;
		/// <summary>
		/// The spawned fire effect, kept so FixedUpdate can move it with the body until it is
		/// destroyed.
		/// </summary>
		private GameObject obj;
		private HurtBox lockOn;
		/// <summary>
		/// Lunge window and speed curve written by MoveSetup. They are read only in wisdom and
		/// master form.
		/// </summary>
		private float MoveSpeed;
		private float MoveStartTime;
		private float MoveStopTime;
		private float initialSpeedCoefficient;
		private float finalSpeedCoefficient;
		private Vector3 forwardDirection;
		/// <summary>
		/// Four independent hit slots. Each holds a firing time in seconds of fixedAge plus the
		/// radius, forward offset and coefficients written by the matching SphereSetup.
		/// </summary>
		private float timer1;
		private float radius1;
		private float distance1;
		private float damageCoefficient1;
		private float procCoefficient1;
		private float timer2;
		private float radius2;
		private float distance2;
		private float damageCoefficient2;
		private float procCoefficient2;
		private float timer3;
		private float radius3;
		private float distance3;
		private float damageCoefficient3;
		private float procCoefficient3;
		private float timer4;
		private float radius4;
		private float distance4;
		private float damageCoefficient4;
		private float procCoefficient4;
		/// <summary>
		/// Each flag lets its slot fire only once per state instance.
		/// </summary>
		private bool fired1 = false;
		private bool fired2 = false;
		private bool fired3 = false;
		private bool fired4 = false;
		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// Written as a single byte, which the three enum values fit into.
			writer.Write((byte)this.comboState);
		}
		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.comboState = (Fire.ComboState)reader.ReadByte();
		}
		public override void OnEnter()
		{
			base.OnEnter();
			// The target is read once on entry. A null result leaves the caster using its own
			// forward direction.
			lockOn = this.GetComponent<MagicLockOn>().GetTrackingTarget();
			initialForwardDirection = forwardDirection;
			FiragaEffect = Sora.Assets.FireEffect;
			this.ASCM = 1f * this.attackSpeedStat;
			this.stopwatch = 0f;
			this.animator = base.GetModelAnimator();
			this.grounded = this.animator.GetBool("isGrounded");
			manaHandler = this.GetComponent<ManaHandler>();
			// With no mana the else branch runs instead and nothing is spent.
			if (manaHandler.manaState)
			{
				manaHandler.SpendMana(cost);
				switch (manaHandler.currentForm)
				{
					case ManaHandler.Formchange.BaseForm:
						// Combo1 and Combo2 share identical values. Only Combo3 uses the larger
						// finisher hits at later times.
						switch (comboState)
						{
							case ComboState.Combo1:
							case ComboState.Combo2:
								if (this.grounded) {
									duration = 1f;
									base.PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, characterBody.gameObject);
									base.characterBody.AddTimedBuff(BuffIndex.EnrageAncientWisp, this.duration - this.earlyExitDuration);
									// Pulses land at 0.2, 0.4, 0.6 and 0.8 s, and the last one
									// doubles the damage coefficient.
									SphereSetup1(3f, 0f, 2f * ASCM, 1f * ASCM, 0.2f);
									SphereSetup2(3f, 0f, 2f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup3(3f, 0f, 2f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup4(3f, 0f, 4f * ASCM, 1f * ASCM, 0.8f);
								} else {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, characterBody.gameObject);
									SphereSetup1(3f, 0f, 2f * ASCM, 1f * ASCM, 0.2f);
									SphereSetup2(3f, 0f, 2f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup3(3f, 0f, 2f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup4(3f, 0f, 4f * ASCM, 1f * ASCM, 0.8f);
								} break;
							case ComboState.Combo3:
								if (this.grounded) {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireFinish", "Fire.playbackRate", duration);
									AkSoundEngine.PostEvent(1829587354u, characterBody.gameObject);
									base.characterBody.AddTimedBuff(BuffIndex.EnrageAncientWisp, this.duration - this.earlyExitDuration);
									SphereSetup1(4f, 0f, 3f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup2(4f, 0f, 3f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup3(4f, 0f, 3f * ASCM, 1f * ASCM, 0.8f);
									SphereSetup4(4f, 0f, 6f * ASCM, 1f * ASCM, 1f);
								} else {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", duration);
									AkSoundEngine.PostEvent(1829587354u, characterBody.gameObject);
									SphereSetup1(4f, 0f, 3f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup2(4f, 0f, 3f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup3(4f, 0f, 3f * ASCM, 1f * ASCM, 0.8f);
									SphereSetup4(4f, 0f, 6f * ASCM, 1f * ASCM, 1f);
								} break;
						}
						break;
					case ManaHandler.Formchange.WisdomForm:
						switch (comboState)
						{
							case ComboState.Combo1:
							case ComboState.Combo2:
								if (this.grounded) {
									duration = 1f;
									base.PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", duration);
									// Wisdom form layers a body animation over the full-body cast
									// and adds a lunge.
									base.PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, characterBody.gameObject);
									base.characterBody.AddTimedBuff(BuffIndex.EnrageAncientWisp, 0.7f);
									// The lunge runs from 0.1 s to 0.7 s and eases from 50 to 10
									// units per second after RecalculateMoveSpeed's factor of 10.
									MoveSetup(0.1f, 0.7f, 5f, 1f);
									SphereSetup1(3f, 0f, 2f * ASCM, 1f * ASCM, 0.2f);
									SphereSetup2(3f, 0f, 2f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup3(3f, 0f, 2f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup4(3f, 0f, 4f * ASCM, 1f * ASCM, 0.8f);
								} else {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", duration);
									base.PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, characterBody.gameObject);
									MoveSetup(0.1f, 0.7f, 5f, 1f);
									SphereSetup1(3f, 0f, 2f * ASCM, 1f * ASCM, 0.2f);
									SphereSetup2(3f, 0f, 2f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup3(3f, 0f, 2f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup4(3f, 0f, 4f * ASCM, 1f * ASCM, 0.8f);
								} break;
							case ComboState.Combo3:
								if (this.grounded) {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireFinish", "Fire.playbackRate", duration);
									base.PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(1829587354u, characterBody.gameObject);
									base.characterBody.AddTimedBuff(BuffIndex.EnrageAncientWisp, 0.7f);
									MoveSetup(0.1f, 0.7f, 7.5f, 1.3f);
									SphereSetup1(5f, 0f, 3f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup2(5f, 0f, 3f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup3(5f, 0f, 3f * ASCM, 1f * ASCM, 0.8f);
									SphereSetup4(5f, 0f, 6f * ASCM, 1f * ASCM, 1f);
								} else {
									duration = 1.5f;
									base.PlayAnimation("FullBody, Override", "MagicFireAir", "Fire.playbackRate", duration);
									base.PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(1829587354u, characterBody.gameObject);
									MoveSetup(0.1f, 0.7f, 7.5f, 1f);
									SphereSetup1(4f, 0f, 3f * ASCM, 1f * ASCM, 0.4f);
									SphereSetup2(4f, 0f, 3f * ASCM, 1f * ASCM, 0.6f);
									SphereSetup3(4f, 0f, 3f * ASCM, 1f * ASCM, 0.8f);
									SphereSetup4(4f, 0f, 6f * ASCM, 1f * ASCM, 1f);
								} break;
						}
						break;
					case ManaHandler.Formchange.MasterForm:
						duration = 1f;
						base.PlayAnimation("FullBody, Override", "MagicFire", "Fire.playbackRate", duration);
						AkSoundEngine.PostEvent(4078968427u, characterBody.gameObject);
						base.characterBody.AddTimedBuff(BuffIndex.EnrageAncientWisp, 0.7f);
						MoveSetup(0.1f, 0.7f, 7.5f, 1f);
						SphereSetup1(3f, 0f, 2f * ASCM, 1f * ASCM, 0.2f);
						SphereSetup2(3f, 0f, 2f * ASCM, 1f * ASCM, 0.4f);
						SphereSetup3(3f, 0f, 2f * ASCM, 1f * ASCM, 0.6f);
						SphereSetup4(3f, 0f, 4f * ASCM, 1f * ASCM, 0.8f);
						// Master form resets the stage, so a Fire chained from here is given
						// Combo2, and in master form that Fire resets again.
						this.comboState = ComboState.Combo1;
						break;
				}
			}
			else
			{
				// Without mana the state ends on its first tick, since fixedAge is already at
				// least zero. The 99 s timers are never reached, so no hit lands.
				duration = 0f;
				SphereSetup1(0.1f, 0f, 1.5f, 1f, 99f);
				SphereSetup2(0.1f, 0f, 1.5f, 1f, 99f);
				SphereSetup3(0.1f, 0f, 1.5f, 1f, 99f);
				SphereSetup4(0.1f, 0f, 1.5f, 1f, 99f);
			}
		}
		/// <summary>
		/// Must run before FixedUpdate reads the lunge fields. Forms that never call it leave those
		/// fields at zero.
		/// </summary>
		public void MoveSetup(float start, float stop, float speed1, float speed2)
		{
			this.MoveStartTime = start;
			this.MoveStopTime = stop;
			this.initialSpeedCoefficient = speed1;
			this.finalSpeedCoefficient = speed2;
		}

		private void RecalculateMoveSpeed()
		{
			// Mathf.Lerp clamps its parameter, so after MoveStopTime the speed stays at the final
			// coefficient. With 5 and 1 at fixedAge 0.35 of 0.7, the speed is 10 × 3 = 30.
			this.MoveSpeed = 10f * Mathf.Lerp(initialSpeedCoefficient, finalSpeedCoefficient, base.fixedAge / this.MoveStopTime);
		}
		public override void FixedUpdate()
        {
			base.FixedUpdate();
			//locking
			if (lockOn != null)
			{
				// Recomputed every tick so the caster keeps turning toward a moving target.
				forwardDirection = (lockOn.transform.position - base.transform.position).normalized;
				base.characterDirection.moveVector = forwardDirection;
			}
			else
			{
				forwardDirection = base.characterDirection.forward;
				base.characterDirection.moveVector = initialForwardDirection;
			}
			if (this.obj != null)
            {
				// Keeps the spawned effect on the caster while it exists.
				this.obj.transform.position = base.transform.position;
            }
			switch (manaHandler.currentForm)
            {
				case ManaHandler.Formchange.WisdomForm:
				case ManaHandler.Formchange.MasterForm:
					// The lunge runs only inside its window and only if the motor and direction
					// components exist.
					if (base.fixedAge >= this.MoveStartTime && base.fixedAge <= this.MoveStopTime && this.characterMotor && this.characterDirection)
					{
						this.RecalculateMoveSpeed();
						// Only the part of the velocity along forwardDirection is kept, and never
						// a negative part. Vertical speed is forced to at least 3, so the lunge
						// lifts slightly instead of dropping.
						Vector3 vector = forwardDirection * this.MoveSpeed;
						float y = vector.y;
						vector.y = 0f;
						float d = Mathf.Max(Vector3.Dot(vector, forwardDirection), 0f);
						vector = forwardDirection * d;
						vector.y = Mathf.Max(y, 3f);
						this.characterMotor.velocity = vector;
					} break;
				default:
					// Other forms hold the body nearly still: vertical speed is zeroed and each
					// horizontal axis is limited to ±1.
					this.characterMotor.velocity.y = 0f;
					this.characterMotor.velocity.x = Mathf.Clamp(this.characterMotor.velocity.x, -1f, 1f);
					this.characterMotor.velocity.z = Mathf.Clamp(this.characterMotor.velocity.z, -1f, 1f);
					break;
			}
			
			// Only the authority decides chaining. The window opens earlyExitDuration before the
			// end, e.g. at 0.9 s of a 1 s cast.
			if (base.isAuthority && base.fixedAge >= this.duration - this.earlyExitDuration)
            {
				// Inputs are checked in the order primary, secondary, utility, so primary wins if
				// several are held. Combo3 ends the chain.
				if (base.inputBank.skill1.down && comboState != Fire.ComboState.Combo3)
                {
					Fire fire = new Fire();
					// The next stage is the current one plus one, cast as the same integer into
					// the next spell's enum.
					fire.comboState = (Fire.ComboState)((int)this.comboState + 1);
					this.outer.SetNextState(fire);
					return;
				}
				if (base.inputBank.skill2.down && comboState != Fire.ComboState.Combo3)
				{
					Blizzard blizzard = new Blizzard();
					blizzard.comboState = (Blizzard.ComboState)((int)this.comboState + 1);
					this.outer.SetNextState(blizzard);
					return;
				}
				if (base.inputBank.skill3.down && comboState != Fire.ComboState.Combo3)
				{
					Thunder thunder = new Thunder();
					thunder.comboState = (Thunder.ComboState)((int)this.comboState + 1);
					this.outer.SetNextState(thunder);
					return;
				}
			}
			// Reaching duration returns to the main state. Otherwise pending hits are checked.
			if (base.fixedAge >= this.duration)
			{
				this.outer.SetNextStateToMain();
			}
			else
            {
				if (this.stopwatch <= this.duration)
				{
					// Slots are tested independently, so one long frame can fire several of them
					// in a single tick.
					if (!fired1 && base.fixedAge >= timer1)
					{
						// Only the first pulse spawns the visual. It faces the caster's forward
						// direction and is destroyed after 1 s.
						obj = UnityEngine.Object.Instantiate(Sora.Assets.FireEffect, base.transform.position, Quaternion.LookRotation(base.characterDirection.forward));
						UnityEngine.Object.Destroy(this.obj, 1f);
						SphereAttack(radius1, distance1, damageCoefficient1, procCoefficient1);
						fired1 = true;
					}
					if (!fired2 && base.fixedAge >= timer2)
					{
						SphereAttack(radius2, distance2, damageCoefficient2, procCoefficient2);
						fired2 = true;
					}
					if (!fired3 && base.fixedAge >= timer3)
					{
						SphereAttack(radius3, distance3, damageCoefficient3, procCoefficient3);
						fired3 = true;
					}
					if (!fired4 && base.fixedAge >= timer4)
					{
						SphereAttack(radius4, distance4, damageCoefficient4, procCoefficient4);
						fired4 = true;
					}
				}
			}
		}
		public void SphereSetup1(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
		{
			this.timer1 = timer;
			this.radius1 = radius;
			this.distance1 = distance;
			this.damageCoefficient1 = DamageCoefficient;
			this.procCoefficient1 = ProcCoefficient;
		}
		public void SphereSetup2(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
		{
			this.timer2 = timer;
            this.radius2 = radius;
            this.distance2 = distance;
            this.damageCoefficient2 = DamageCoefficient;
            this.procCoefficient2 = ProcCoefficient;
		}
		public void SphereSetup3(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
		{
			this.timer3 = timer;
			this.radius3 = radius;
			this.distance3 = distance;
			this.damageCoefficient3 = DamageCoefficient;
			this.procCoefficient3 = ProcCoefficient;
		}
		public void SphereSetup4(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float timer)
		{
			this.timer4 = timer;
			this.radius4 = radius;
			this.distance4 = distance;
			this.damageCoefficient4 = DamageCoefficient;
			this.procCoefficient4 = ProcCoefficient;
		}

        /// <summary>
        /// Hits every enemy HurtBoxGroup in a sphere once per call. The struck list is local, so
        /// the next pulse can hit the same targets again.
        /// </summary>
        public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient)
        {
			List<HurtBoxGroup> victimsStruck = new List<HurtBoxGroup>();
			// The center is 0.8 units above the motor plus distance along forward. Every caller
			// here passes 0, so it centers on the body.
			Vector3 vector = base.characterMotor.transform.position + Vector3.up * 0.8f + base.characterDirection.forward * distance;
			Collider[] array = Physics.OverlapSphere(vector, radius, LayerIndex.entityPrecise.mask);
			foreach (Collider collider in array)
			{
				HurtBox hurtBox = collider.GetComponentInChildren<HurtBox>();
				// Skips a collider whose group was already hit in this pulse, so a target with
				// many colliders takes one hit.
				if (victimsStruck.Count(x => x == hurtBox.hurtBoxGroup) <= 0)
				{
					// Hurtboxes on the caster's own team are ignored.
					if (!(hurtBox.GetComponent<HurtBox>().teamIndex == base.teamComponent.teamIndex))
					{
						victimsStruck.Add(hurtBox.hurtBoxGroup);
						HealthComponent healthComponent = hurtBox.healthComponent;
						DamageInfo damageInfo = new DamageInfo();
						// Damage is the body's damage stat times the coefficient. Crit is rolled
						// separately for each victim, and every hit carries a one-second stun.
						damageInfo.damage = this.damageStat * DamageCoefficient;
						damageInfo.attacker = base.gameObject;
						damageInfo.procCoefficient = ProcCoefficient;
						damageInfo.position = hurtBox.transform.position;
						damageInfo.crit = base.RollCrit();
						damageInfo.damageType = DamageType.Stun1s;
						healthComponent.TakeDamage(damageInfo);
					}
				}
			}
		}
		public override void OnExit()
		{
			base.OnExit();
		}

		/// <summary>
		/// Lower-priority interrupts cannot cancel the cast.
		/// </summary>
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}

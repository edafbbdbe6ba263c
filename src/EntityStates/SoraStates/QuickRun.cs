/*
 * A short dash: on the ground it runs forward at high speed, and in the air it dodges with a
 * forced upward push. Each move needs both AerialDodgeHandler's flag and a form that allows it.
 * The authority picks the direction once on entry, and serialization keeps other copies in sync.
 * Each tick rebuilds velocity from the actual position change. Using the run clears canRun, and
 * ending an airborne dash clears canDodge.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.SoraStates
{
	public class QuickRun : BaseSkillState
	{
		public static string dodgeSoundString;
		public static float dodgeFOV;
		/// <summary>
		/// Initial and final coefficients are both 3, so the run speed is a constant 11 × 3 = 33
		/// and the dodge speed 7 × 3 = 21.
		/// </summary>
		[SerializeField]
		public float duration = 0.3f;
		[SerializeField]
		public float initialSpeedCoefficient = 3f;
		[SerializeField]
		public float finalSpeedCoefficient = 3f;
		private float rollSpeed;
		private Vector3 forwardDirection;
		private Animator animator;
		private Vector3 previousPosition;
		public bool grounded;
		private bool canRun;
		private bool canDodge;
		private ManaHandler manaHandler;
		private Vector3 initialRotation;
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			this.animator = base.GetModelAnimator();
			grounded = animator.GetBool("isGrounded");
			manaHandler = GetComponent<ManaHandler>();
			// The run needs base or wisdom form and the dodge needs base or master form. Valour
			// form gets neither, and the state then only plays sound and waits out its duration.
			this.canRun = GetComponent<AerialDodgeHandler>().canRun && (manaHandler.currentForm == ManaHandler.Formchange.BaseForm || manaHandler.currentForm == ManaHandler.Formchange.WisdomForm);
			this.canDodge = GetComponent<AerialDodgeHandler>().canDodge && (manaHandler.currentForm == ManaHandler.Formchange.BaseForm || manaHandler.currentForm == ManaHandler.Formchange.MasterForm);
			Util.PlaySound(dodgeSoundString, base.gameObject);
			this.animator = base.GetModelAnimator();
			if (base.isAuthority && base.inputBank && base.characterDirection)
			{
				// Falls back to the facing direction when there is no movement input.
				this.forwardDirection = ((base.inputBank.moveVector == Vector3.zero) ? base.characterDirection.forward : base.inputBank.moveVector).normalized;
			}
				if (grounded && canRun)
				{
					PlayAnimation("Body", "QuickRun", "QuickRun.playbackRate", this.duration);
					AkSoundEngine.PostEvent(1775514257u, characterBody.gameObject);
				}
				else if (!grounded && canDodge)
				{
					PlayAnimation("Body", "AerialDodge", "QuickRun.playbackRate", this.duration);
				}
			this.RecalculateRollSpeed();
			if (this.characterMotor && this.characterDirection && grounded && canRun)
			{
				this.characterMotor.velocity.y = 0f;
				// The ground run starts at full speed at once. Its direction is stored so the
				// facing stays fixed for the whole dash.
				this.characterMotor.velocity = this.forwardDirection * this.rollSpeed;
				initialRotation = this.forwardDirection;
			}
			// Setting previousPosition one velocity step behind makes the first tick's direction
			// match the starting velocity.
			Vector3 velocity = this.characterMotor ? this.characterMotor.velocity : Vector3.zero;
			this.previousPosition = base.transform.position - velocity;
		}

		private void RecalculateRollSpeed()
		{
			this.rollSpeed = 11f * Mathf.Lerp(this.initialSpeedCoefficient, this.finalSpeedCoefficient, base.fixedAge / this.duration);
		}

		private void RecalculateDodgeSpeed()
		{
			this.rollSpeed = 7f * Mathf.Lerp(this.initialSpeedCoefficient, this.finalSpeedCoefficient, base.fixedAge / this.duration);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Direction comes from actual movement since the last tick, so a body that did not
			// move gets no velocity change.
			Vector3 direction = (base.transform.position - this.previousPosition).normalized;
			if (this.characterMotor && this.characterDirection && direction != Vector3.zero)
			{
				if (grounded && canRun)
				{
					this.RecalculateRollSpeed();
					Vector3 vector = direction * this.rollSpeed;
					float y = vector.y;
					vector.y = 0f;
					// Keeps only the forward component and never a backward one. Only upward
					// vertical motion is kept.
					float d = Mathf.Max(Vector3.Dot(vector, this.forwardDirection), 0f);
					vector = this.forwardDirection * d;
					vector.y += Mathf.Max(y, 0f);
					this.characterMotor.velocity = vector;
					this.characterDirection.moveVector = this.initialRotation;
					// Cleared on each run tick, so the run cannot be used again until something
					// else sets it back.
					GetComponent<AerialDodgeHandler>().canRun = false;
				}
				else if (!grounded && canDodge)
				{
					this.RecalculateDodgeSpeed();
					Vector3 vector = direction * this.rollSpeed;
					float y = vector.y;
					// The dodge always adds at least 11 units of upward speed on top of the
					// forward component.
					vector.y = 11f;
					float d = Mathf.Max(Vector3.Dot(vector, this.forwardDirection), 0f);
					vector = this.forwardDirection * d;
					vector.y += Mathf.Max(y, 11f);
					this.characterMotor.velocity = vector;
				}
			}
			this.previousPosition = base.transform.position;
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
			if (base.cameraTargetParams)
			{
				base.cameraTargetParams.fovOverride = -1f;
			}
			if (!grounded)
			{
				// Starting airborne consumes the dodge even when no dodge movement was performed.
				GetComponent<AerialDodgeHandler>().canDodge = false;
			}
			base.OnExit();
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// forwardDirection is set only on the authority, so it is sent to keep other copies
			// dashing the same way.
			writer.Write(this.forwardDirection);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.forwardDirection = reader.ReadVector3();
		}
	}
}

/*
 * Shared base for Sora skill states. OnEnter caches SoraBehaviour and the model's Animator,
 * transform and ChildLocator, and the properties derive recovery, targeting, skin and voice
 * choices from them. Derived states call base.OnEnter first so these fields are set before use.
 */
using EntityStates;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace Sora
{
    internal class SoraBaseState : BaseSkillState
    {
        public SoraBehaviour behaviour;
        public Animator animator;
        public Transform modelTransform;
        public ChildLocator childLocator;
        public HurtBox lastTarget;

        public bool shadow
        {
            // Shadow counts skin index 6 or the behaviour's isShadow flag; riku is skin index 9.
            get { return characterBody.skinIndex == 6u || behaviour.isShadow; }
        }

        public bool riku
        {
            get { return characterBody.skinIndex == 9u; }
        }

        public bool jp_VO
        {
            get { return MainPlugin.enableJPVoice.Value; }
        }

        public bool inRecovery
        {
            // inRecovery falls back to false when no behaviour was found, while target and
            // lockedTarget read the behaviour directly.
            get { return behaviour ? behaviour.inRecovery : false; }
        }

        public HurtBox target
        {
            // A locked target takes precedence over the behaviour's current target.
            get { return behaviour.lockedTarget ? behaviour.lockedTarget : behaviour.target; }
        }

        public HurtBox lockedTarget
        {
            get { return behaviour.lockedTarget; }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            behaviour = GetComponent<SoraBehaviour>();
            animator = GetModelAnimator();
            modelTransform = animator.transform;
            childLocator = modelTransform.GetComponent<ChildLocator>();
            // lastTarget is only written when a target exists on entry, so it stays null
            // otherwise.
            if (target)
            {
                lastTarget = target;
            }
        }
    }
}

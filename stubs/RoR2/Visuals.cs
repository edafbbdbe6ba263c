// Stand-in for a few of the game's (RoR2) visual components: shader fades and area indicators that
// only hold their place, the particle-end clean-up and the scale curve that grows an object.
using UnityEngine;

namespace RoR2
{
    /// <summary>Fades a material's alpha in the game; here only its enabled flag matters.</summary>
    public class AnimateShaderAlpha : MonoBehaviour { }

    public class TeamAreaIndicator : MonoBehaviour { }

    /// <summary>Destroys its object once the longest of its particle systems has played (duration / simulation speed).</summary>
    public class DestroyOnParticleEnd : MonoBehaviour
    {
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            float end = 0f;
            foreach (var system in GetComponentsInChildren<ParticleSystem>())
            {
                var main = system.main;
                end = Mathf.Max(end, main.simulationSpeed > 0f ? main.duration / main.simulationSpeed : float.PositiveInfinity);
            }
            if (age >= end) Destroy(gameObject);
        }
    }

    /// <summary>Scales its transform from the scale it had when enabled by the curves over timeMax seconds.</summary>
    public class ObjectScaleCurve : MonoBehaviour
    {
        public float timeMax = 1f;
        public AnimationCurve overallCurve;
        public AnimationCurve curveX;
        public AnimationCurve curveY;
        public AnimationCurve curveZ;
        public bool useOverallCurveOnly;
        private Vector3 baseScale;
        private float time;

        private void OnEnable()
        {
            baseScale = transform.localScale;
            time = 0f;
        }

        private void Update()
        {
            time = Mathf.Min(time + Time.deltaTime, timeMax);
            float t = timeMax > 0f ? time / timeMax : 1f;
            float all = overallCurve != null ? overallCurve.Evaluate(t) : 1f;
            transform.localScale = useOverallCurveOnly ? baseScale * all
                : new Vector3(baseScale.x * all * Eval(curveX, t), baseScale.y * all * Eval(curveY, t), baseScale.z * all * Eval(curveZ, t));
        }

        private static float Eval(AnimationCurve curve, float t) => curve != null ? curve.Evaluate(t) : 1f;
    }
}

// Stand-in for the engine's UI (UnityEngine.UI), the text library (TMPro), the game's UI helpers
// (RoR2.UI) and the input library's rotation effect (Rewired). What is only seen holds its values.
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public bool fillCenter = true;
        [SerializeField] private float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class VerticalLayoutGroup : Behaviour
    {
        public bool childControlWidth = true;
        public bool childControlHeight = true;
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}

namespace RoR2.UI
{
    /// <summary>Shows its token's string in the text beside it when it starts.</summary>
    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;

        private void Start()
        {
            var label = GetComponent<TMPro.TMP_Text>();
            if (label && !string.IsNullOrEmpty(token)) label.text = Language.GetString(token);
        }
    }

    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText;
        public string overrideBodyText;
    }
}

namespace Rewired.ComponentControls.Effects
{
    /// <summary>Turns its transform about one local axis, in degrees per second.</summary>
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum RotationAxis { XAxis, YAxis, ZAxis }
        public enum Speed { Slow, Fast }

        public RotationAxis rotateAroundAxis;
        public float slowRotationSpeed;
        public float fastRotationSpeed;
        public Speed speed;

        private void Update()
        {
            float angle = (speed == Speed.Fast ? fastRotationSpeed : slowRotationSpeed) * Time.deltaTime;
            transform.Rotate(rotateAroundAxis == RotationAxis.XAxis ? new Vector3(angle, 0f, 0f)
                : rotateAroundAxis == RotationAxis.YAxis ? new Vector3(0f, angle, 0f) : new Vector3(0f, 0f, angle));
        }
    }
}

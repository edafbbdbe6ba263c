// Stand-in for the game's HUD (RoR2.UI): the player's HUD with its health bar and crosshair, and
// the On.RoR2.UI hook on its update.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public class HealthBar : MonoBehaviour { public HealthComponent source; }

    public class HudElement : MonoBehaviour
    {
        [System.NonSerialized] public HUD hud;
        [System.NonSerialized] public GameObject targetBodyObject;
    }

    public class CrosshairController : MonoBehaviour
    {
        [System.Serializable]
        public struct SpritePosition
        {
            public RectTransform target;
            public Vector3 zeroPosition, onePosition;
        }
        public SpritePosition[] spriteSpreadPositions = new SpritePosition[0];
        public float maxSpreadAngle;
    }

    /// <summary>The player's HUD. Its update runs the On.RoR2.UI.HUD.Update hooks every frame.</summary>
    public class HUD : MonoBehaviour
    {
        public static readonly List<HUD> readOnlyInstanceList = new List<HUD>();
        public GameObject mainUIPanel;
        public Transform crosshairRoot;
        [System.NonSerialized] public GameObject targetBodyObject;
        [System.NonSerialized] public GameObject crosshairInstance;
        [System.NonSerialized] public LocalUser localUser;

        private void OnEnable() => readOnlyInstanceList.Add(this);
        private void OnDisable() => readOnlyInstanceList.Remove(this);

        /// <summary>Called by the game once a frame, after the Update pass; a throw is logged, as for any message.</summary>
        public void RunUpdate() { try { On.RoR2.UI.HUD.Run(this); } catch (System.Exception e) { Host.Engine.errors.Add(e); } }

        /// <summary>The HUD's own update: follows the local user's body and shows its crosshair.</summary>
        internal void OwnUpdate()
        {
            var body = localUser?.currentNetworkUser?.master?.GetBody();
            targetBodyObject = body ? body.gameObject : null;
            if (body && !crosshairInstance && body._defaultCrosshairPrefab)
            {
                crosshairInstance = Instantiate(body._defaultCrosshairPrefab, crosshairRoot ? crosshairRoot : transform);
                var element = crosshairInstance.GetComponent<HudElement>() ?? crosshairInstance.AddComponent<HudElement>();
                element.hud = this;
                element.targetBodyObject = body.gameObject;
            }
        }
    }
}

namespace On.RoR2.UI
{
    public static class HUD
    {
        public delegate void orig_Update(global::RoR2.UI.HUD self);
        public delegate void hook_Update(orig_Update orig, global::RoR2.UI.HUD self);
        private static readonly List<hook_Update> hooks = new List<hook_Update>();
        public static event hook_Update Update { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.UI.HUD self)
        {
            orig_Update call = h => h.OwnUpdate();
            foreach (var hook in hooks.ToArray())
            {
                var inner = call; var outer = hook;
                call = h => outer(inner, h);
            }
            call(self);
        }
    }

    /// <summary>Placeholder: Prefabs.cs names this hook class in a using alias and uses nothing of it.</summary>
    public static class HudOverlayManager { }
}

namespace UnityEngine.Bindings
{
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public sealed class NotNullAttribute : System.Attribute { }
}

// Placeholders for namespaces that a `using` names and whose types nothing uses.
namespace UnityEngine.SocialPlatforms { internal static class Placeholder { } }
namespace RoR2.Networking { internal static class Placeholder { } }
namespace RoR2.ContentManagement { internal static class Placeholder { } }
namespace RoR2.ConVar { internal static class Placeholder { } }
namespace RoR2.Orbs { internal static class Placeholder { } }

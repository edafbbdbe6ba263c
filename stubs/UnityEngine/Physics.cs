// Stand-in for the game engine's physics: colliders as plain spheres, rigidbodies that move by
// their velocity, and the trigger pass that sends OnTriggerStay each step.
using System.Collections.Generic;
using System.Linq;
using Host;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        /// <summary>Radius-like extent before scaling.</summary>
        internal virtual float LocalExtent => 0f;
        public Vector3 worldCenter => transform.TransformPoint(center);
        /// <summary>The extent scaled by the largest axis of lossyScale.</summary>
        public float worldExtent
        {
            get { var s = transform.lossyScale; return LocalExtent * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float LocalExtent => radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override float LocalExtent => Mathf.Max(radius, height / 2f);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        /// <summary>Fraction of the velocity lost per second.</summary>
        public float drag;
        public bool isKinematic;
    }

    public static class Physics
    {
        /// <summary>Called by Host.Engine once per step, right after the FixedUpdate pass.</summary>
        public static void Simulate()
        {
            var live = Engine.roots.ToArray().SelectMany(r => r.Tree(false)).Where(g => g.isLive && g.activeInHierarchy).ToArray();

            // Gravity is left out: bodies fall through their own motors, and projectiles fly straight.
            foreach (var rb in live.SelectMany(g => g.GetComponents<Rigidbody>()))
            {
                if (rb.isKinematic) continue;
                if (rb.drag > 0f) rb.velocity *= Mathf.Clamp01(1f - rb.drag * Engine.StepSeconds);
                rb.transform.position += rb.velocity * Engine.StepSeconds;
            }

            var colliders = live.SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToArray();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    // Colliders of one object tree belong to one body and never touch each other.
                    if (ReferenceEquals(a.transform.root, b.transform.root)) continue;
                    if (!a || !b || !a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy) continue;
                    if ((a.worldCenter - b.worldCenter).magnitude > a.worldExtent + b.worldExtent) continue;
                    SendStay(a.gameObject, b);
                    SendStay(b.gameObject, a);
                }
        }

        private static void SendStay(GameObject target, Collider other)
        {
            foreach (var behaviour in target.GetComponents<Behaviour>())
                if (behaviour && behaviour.enabled) Engine.Send(behaviour, "OnTriggerStay", other);
        }
    }
}

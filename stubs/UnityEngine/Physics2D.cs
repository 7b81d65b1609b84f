// Stands in for the Unity engine: plain 2D physics (velocity + gravity, box overlap triggers), no physics engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
    }

    /// <summary>
    /// No isTrigger here: every overlapping pair gets trigger messages, while Unity sends
    /// OnTriggerEnter2D and OnTriggerExit2D only when at least one of the two colliders is a
    /// trigger.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();

        internal virtual Vector2 Size => new Vector2(0, 0);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        internal override Vector2 Size => size;
    }

    public static class Physics2D
    {
        static readonly Vector2 gravity = new Vector2(0, -9.81f);
        static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        // Each frame: bodies move by velocity (and gravity unless kinematic); collider pairs that start to overlap get
        // OnTriggerEnter2D on both objects, pairs that separate get OnTriggerExit2D. As in Unity, a pair needs a
        // Rigidbody2D on at least one side, and colliders of the same Rigidbody2D ignore each other.
        internal static void Step(float dt)
        {
            var colliders = new List<Collider2D>();
            foreach (var c in EngineLoop.components.ToArray())
            {
                if (c.destroyed || !c.awoken || !c.gameObject.activeInHierarchy) continue;
                if (c is Rigidbody2D rb)
                {
                    if (!rb.isKinematic) rb.velocity = rb.velocity + gravity * (rb.gravityScale * dt);
                    if (rb.velocity.x != 0 || rb.velocity.y != 0)
                        rb.transform.position = rb.transform.position + (Vector3)(rb.velocity * dt);
                }
                if (c is Collider2D col && col.enabled) colliders.Add(col);
            }
            var live = new HashSet<Collider2D>(colliders);
            contacts.RemoveWhere(p => !live.Contains(p.Item1) || !live.Contains(p.Item2));
            for (var i = 0; i < colliders.Count; i++)
                for (var j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || a.attachedRigidbody == b.attachedRigidbody) continue;
                    var touching = Overlap(a, b);
                    if (touching ? contacts.Add((a, b)) : contacts.Remove((a, b)))
                    {
                        var message = touching ? "OnTriggerEnter2D" : "OnTriggerExit2D";
                        if (!a.destroyed && !b.destroyed) EngineLoop.SendToAll(a.gameObject, message, b);
                        if (!a.destroyed && !b.destroyed) EngineLoop.SendToAll(b.gameObject, message, a);
                    }
                }
        }

        /// <summary>
        /// Boxes stay axis-aligned here and rotation is ignored, unlike Unity, where a
        /// BoxCollider2D turns with its Transform.
        /// </summary>
        static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector3 sa = a.transform.lossyScale, sb = b.transform.lossyScale;
            Vector3 pa = a.transform.position, pb = b.transform.position;
            var ax = pa.x + a.offset.x * sa.x;
            var ay = pa.y + a.offset.y * sa.y;
            var bx = pb.x + b.offset.x * sb.x;
            var by = pb.y + b.offset.y * sb.y;
            return Math.Abs(ax - bx) < (Math.Abs(a.Size.x * sa.x) + Math.Abs(b.Size.x * sb.x)) / 2
                   && Math.Abs(ay - by) < (Math.Abs(a.Size.y * sa.y) + Math.Abs(b.Size.y * sb.y)) / 2;
        }

        internal static void Reset() => contacts.Clear();
    }
}

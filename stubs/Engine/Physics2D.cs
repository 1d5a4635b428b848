// Stand-in for the Unity engine's 2D physics: bodies, box and circle colliders, contact and trigger messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public float mass = 1;
        public bool isKinematic;
        internal Vector2 force;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }

        internal bool IsDynamic => !isKinematic && gameObject.activeInHierarchy;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        // World centre and scale, rotation ignored.
        internal Vector2 Center(out Vector2 scale)
        {
            Vector3 s = transform.lossyScale;
            scale = new Vector2(Math.Abs(s.x), Math.Abs(s.y));
            Vector3 p = transform.position;
            return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    internal static class Physics2DWorld
    {
        const float MaxSubStep = 0.1f;
        static HashSet<Pair> previous = new HashSet<Pair>();

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D A, B;
            public Pair(Collider2D a, Collider2D b) { A = a; B = b; }
            public bool Equals(Pair o) =>
                ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B) || ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A);
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }

        internal static void Step(float dt)
        {
            var colliders = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && c.gameObject.activeInHierarchy) colliders.Add(c);
            var bodyOf = new Dictionary<Collider2D, Rigidbody2D>(ReferenceEqualityComparer.Instance);
            var moving = new List<Collider2D>();
            foreach (var c in colliders)
            {
                bodyOf[c] = c.attachedRigidbody;
                if (IsDynamic(bodyOf[c])) moving.Add(c);
            }

            var found = new List<Pair>();
            var seen = new HashSet<Pair>();
            void Test(Collider2D a)
            {
                foreach (var b in colliders)
                {
                    if (ReferenceEquals(a, b) || ReferenceEquals(bodyOf[a], bodyOf[b]) && bodyOf[a] != null) continue;
                    var pair = new Pair(a, b);
                    if (!seen.Contains(pair) && Overlap(a, b)) { seen.Add(pair); found.Add(pair); }
                }
            }

            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (!IsDynamic(body)) continue;
                body.velocity += (Physics2D.gravity * body.gravityScale + body.force / body.mass) * dt;
                body.force = Vector2.zero;
                var own = colliders.FindAll(c => ReferenceEquals(bodyOf[c], body));
                Vector2 move = body.velocity * dt;
                int steps = Math.Max(1, (int)Math.Ceiling(move.magnitude / MaxSubStep));
                for (int i = 0; i < steps; i++)
                {
                    body.position += move / steps;
                    int before = found.Count;
                    foreach (var c in own) Test(c);
                    // A new solid contact stops the body where it touches: it does not pass through.
                    bool hit = false;
                    for (int k = before; k < found.Count; k++)
                        hit |= !found[k].A.isTrigger && !found[k].B.isTrigger && !previous.Contains(found[k]);
                    // Only the position stops here and the velocity keeps its value, whereas
                    // Unity's solver changes the velocity and pushes the bodies apart.
                    if (hit) break;
                }
            }
            foreach (var c in moving) Test(c);

            foreach (var pair in found)
            {
                if (previous.Contains(pair)) continue;
                if (pair.A.isTrigger || pair.B.isTrigger)
                {
                    Send(pair.A, "OnTriggerEnter2D", pair.B);
                    Send(pair.B, "OnTriggerEnter2D", pair.A);
                }
                else
                {
                    Send(pair.A, "OnCollisionEnter2D", new Collision2D { collider = pair.B });
                    Send(pair.B, "OnCollisionEnter2D", new Collision2D { collider = pair.A });
                }
            }
            foreach (var pair in previous)
            {
                // A solid pair that parts sends nothing in this stub, whereas Unity sends
                // OnCollisionExit2D, and no OnTriggerStay2D or OnCollisionStay2D is ever sent
                // here, unlike Unity.
                if (seen.Contains(pair) || !pair.A.isTrigger && !pair.B.isTrigger) continue;
                Send(pair.A, "OnTriggerExit2D", pair.B);
                Send(pair.B, "OnTriggerExit2D", pair.A);
            }
            previous = seen;
        }

        static bool IsDynamic(Rigidbody2D body) => body != null && body.IsDynamic;

        // To the collider's object and, when it is another one, to the object of its body.
        static void Send(Collider2D to, string message, object value)
        {
            if (to == null) return;
            to.gameObject.SendMessage(message, value);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) body.gameObject.SendMessage(message, value);
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is CircleCollider2D && b is BoxCollider2D) (a, b) = (b, a);
            Vector2 ca = a.Center(out Vector2 sa), cb = b.Center(out Vector2 sb);
            if (a is BoxCollider2D boxA && b is BoxCollider2D boxB)
                return Math.Abs(ca.x - cb.x) * 2 < boxA.size.x * sa.x + boxB.size.x * sb.x
                    && Math.Abs(ca.y - cb.y) * 2 < boxA.size.y * sa.y + boxB.size.y * sb.y;
            float rb = ((CircleCollider2D)b).radius * Math.Max(sb.x, sb.y);
            if (a is CircleCollider2D circleA)
            {
                float ra = circleA.radius * Math.Max(sa.x, sa.y);
                return (ca - cb).sqrMagnitude < (ra + rb) * (ra + rb);
            }
            var box = (BoxCollider2D)a;
            float hx = box.size.x * sa.x / 2, hy = box.size.y * sa.y / 2;
            var nearest = new Vector2(Math.Clamp(cb.x, ca.x - hx, ca.x + hx), Math.Clamp(cb.y, ca.y - hy, ca.y + hy));
            return (nearest - cb).sqrMagnitude < rb * rb;
        }
    }
}

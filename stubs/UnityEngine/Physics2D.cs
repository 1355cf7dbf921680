// Stand-in of the Unity engine (not the engine itself): plain 2D physics with axis-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force, Impulse
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // In Force mode this stub changes velocity at once, by force / mass times
            // Time.fixedDeltaTime; Unity gathers forces and applies them during the next physics
            // step.
            velocity += mode == ForceMode2D.Force ? force / mass * Time.fixedDeltaTime : force / mass;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        public Vector2 offset { get; set; }

        // World box: position plus the scaled offset, size scaled; rotation is ignored.
        internal void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.LossyScale;
            Vector3 position = transform.position;
            Vector2 center = new Vector2(position.x + offset.x * scale.x, position.y + offset.y * scale.y);
            Vector2 half = new Vector2(MathF.Abs(size.x * scale.x) / 2f, MathF.Abs(size.y * scale.y) / 2f);
            min = center - half;
            max = center + half;
        }
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other)
        {
            collider = other;
        }

        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        private const float Skin = 0.01f;

        internal sealed class Contact
        {
            internal Collider2D A;
            internal Collider2D B;
            internal bool Trigger;
        }

        // Pairs in contact after the last physics step, keyed by the colliders' ids.
        internal static Dictionary<(int, int), Contact> Contacts = new Dictionary<(int, int), Contact>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            float length = direction.magnitude;
            if (length == 0f)
            {
                return hits.ToArray();
            }

            Vector2 d = direction / length;
            foreach (BoxCollider2D box in LiveColliders())
            {
                box.GetBox(out Vector2 min, out Vector2 max);
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                Vector2 normal = Vector2.zero;
                if (!Slab(origin.x, d.x, min.x, max.x, ref enter, ref exit, ref normal, new Vector2(1f, 0f))
                    || !Slab(origin.y, d.y, min.y, max.y, ref enter, ref exit, ref normal, new Vector2(0f, 1f))
                    || exit < MathF.Max(enter, 0f))
                {
                    continue;
                }

                if (enter < 0f)
                {
                    hits.Add(new RaycastHit2D { point = origin, normal = -d, distance = 0f, collider = box });
                }
                else
                {
                    hits.Add(new RaycastHit2D { point = origin + d * enter, normal = normal, distance = enter, collider = box });
                }
            }

            return hits.OrderBy(h => h.distance).ToArray();
        }

        // One slab of the slab method; false when the ray misses it.
        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit, ref Vector2 normal, Vector2 axis)
        {
            if (d == 0f)
            {
                return o >= min && o <= max;
            }

            float t1 = (min - o) / d;
            float t2 = (max - o) / d;
            if (MathF.Min(t1, t2) > enter)
            {
                enter = MathF.Min(t1, t2);
                normal = axis * (d > 0f ? -1f : 1f);
            }

            exit = MathF.Min(exit, MathF.Max(t1, t2));
            return true;
        }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in Host.Components.OfType<Rigidbody2D>().Where(Host.IsRunnable).ToArray())
            {
                if (!body.isKinematic)
                {
                    body.velocity += gravity * body.gravityScale * dt;
                }

                Vector2 move = body.velocity * dt;
                body.transform.position += new Vector3(move.x, move.y, 0f);
            }

            List<BoxCollider2D> colliders = LiveColliders();
            Rigidbody2D[] bodies = colliders.Select(BodyOf).ToArray();
            Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    BoxCollider2D a = colliders[i];
                    BoxCollider2D b = colliders[j];
                    Rigidbody2D bodyA = bodies[i];
                    Rigidbody2D bodyB = bodies[j];
                    // Pairs where both objects have bodies are kept even when both are kinematic,
                    // so they can report collisions. In Unity, kinematic bodies by default get
                    // collision messages only against dynamic bodies.
                    if ((bodyA == null && bodyB == null) || ReferenceEquals(bodyA, bodyB))
                    {
                        continue;
                    }

                    bool trigger = a.isTrigger || b.isTrigger;
                    a.GetBox(out Vector2 minA, out Vector2 maxA);
                    b.GetBox(out Vector2 minB, out Vector2 maxB);
                    float skin = trigger ? 0f : Skin;
                    float overlapX = MathF.Min(maxA.x, maxB.x) - MathF.Max(minA.x, minB.x);
                    float overlapY = MathF.Min(maxA.y, maxB.y) - MathF.Max(minA.y, minB.y);
                    bool touching = trigger ? overlapX > 0f && overlapY > 0f : overlapX >= -skin && overlapY >= -skin;
                    if (!touching)
                    {
                        continue;
                    }

                    contacts[(a.Id, b.Id)] = new Contact { A = a, B = b, Trigger = trigger };
                    if (!trigger && overlapX > 0f && overlapY > 0f)
                    {
                        PushApart(bodyA, bodyB, minA, maxA, minB, maxB, overlapX, overlapY);
                    }
                }
            }

            Dictionary<(int, int), Contact> previous = Contacts;
            Contacts = contacts;
            foreach (KeyValuePair<(int, int), Contact> ended in previous)
            {
                if (!contacts.ContainsKey(ended.Key) && ended.Value.Trigger)
                {
                    SendBoth(ended.Value, "OnTriggerExit2D");
                }
            }

            foreach (KeyValuePair<(int, int), Contact> contact in contacts)
            {
                bool isNew = !previous.ContainsKey(contact.Key);
                if (contact.Value.Trigger)
                {
                    SendBoth(contact.Value, isNew ? "OnTriggerEnter2D" : "OnTriggerStay2D");
                }
                else if (isNew)
                {
                    // Solid contacts only get OnCollisionEnter2D here; this stub never sends
                    // OnCollisionStay2D or OnCollisionExit2D, which Unity does.
                    Host.Send(contact.Value.A.gameObject, "OnCollisionEnter2D", true, new Collision2D(contact.Value.B), true);
                    Host.Send(contact.Value.B.gameObject, "OnCollisionEnter2D", true, new Collision2D(contact.Value.A), true);
                }
            }
        }

        // Each dynamic body leaves the other box along the axis of shorter penetration (half each
        // when both are dynamic), losing its velocity on that axis when moving into the box.
        private static void PushApart(Rigidbody2D bodyA, Rigidbody2D bodyB, Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB, float overlapX, float overlapY)
        {
            bool dynamicA = bodyA != null && !bodyA.isKinematic;
            bool dynamicB = bodyB != null && !bodyB.isKinematic;
            float share = dynamicA && dynamicB ? 0.5f : 1f;
            bool alongX = overlapX < overlapY;
            float depth = alongX ? overlapX : overlapY;
            float sideA = alongX ? (minA.x + maxA.x < minB.x + maxB.x ? -1f : 1f) : (minA.y + maxA.y < minB.y + maxB.y ? -1f : 1f);
            if (dynamicA)
            {
                Push(bodyA, alongX, sideA * depth * share);
            }

            if (dynamicB)
            {
                Push(bodyB, alongX, -sideA * depth * share);
            }
        }

        private static void Push(Rigidbody2D body, bool alongX, float amount)
        {
            Vector2 velocity = body.velocity;
            if (alongX)
            {
                body.transform.position += new Vector3(amount, 0f, 0f);
                velocity.x = velocity.x * amount < 0f ? 0f : velocity.x;
            }
            else
            {
                body.transform.position += new Vector3(0f, amount, 0f);
                velocity.y = velocity.y * amount < 0f ? 0f : velocity.y;
            }

            body.velocity = velocity;
        }

        private static void SendBoth(Contact contact, string message)
        {
            Host.Send(contact.A.gameObject, message, true, contact.B, true);
            Host.Send(contact.B.gameObject, message, true, contact.A, true);
        }

        private static List<BoxCollider2D> LiveColliders() => Host.Components.OfType<BoxCollider2D>().Where(Host.IsRunnable).ToList();

        // The body on the collider's object or its nearest ancestor.
        private static Rigidbody2D BodyOf(Collider2D collider)
        {
            for (Transform t = collider.transform; t != null; t = t.parent)
            {
                Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                if (body != null && !body.Destroying)
                {
                    return body;
                }
            }

            return null;
        }
    }
}

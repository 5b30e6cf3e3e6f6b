// Stand-in for Unity's 2D physics, not Unity's code: bodies with gravity, boxes and tiles that
// overlap, the trigger and collision messages the scripts receive, and bodies that stand on floors.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        internal Vector2 force;

        // A force over one fixed step on a mass of 1.
        public void AddForce(Vector2 force)
        {
            this.force += force;
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal abstract IEnumerable<(Vector2 min, Vector2 max)> Boxes();
    }

    public class BoxCollider2D : Collider2D
    {
        // In world units: the object's scale is not applied.
        public Vector2 size = new Vector2(1, 1);

        internal override IEnumerable<(Vector2 min, Vector2 max)> Boxes()
        {
            Vector2 centre = transform.position;
            yield return (centre - size / 2, centre + size / 2);
        }
    }

    public struct ContactPoint2D
    {
        // normal: the outward normal of the receiver's surface, toward the other collider.
        public Vector2 point, normal;
        public float separation;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
        public ContactPoint2D[] contacts;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }

        internal static void Simulate()
        {
            List<GameObject> scene = GameObject.Scene();
            foreach (Rigidbody2D body in scene.Select(go => go.GetComponent<Rigidbody2D>()).Where(b => b != null))
            {
                body.velocity += (gravity * body.gravityScale + body.force) * Time.deltaTime;
                body.force = Vector2.zero;
                body.transform.position += (Vector3)(body.velocity * Time.deltaTime);
            }
            List<Collider2D> colliders = scene.SelectMany(go => go.components).OfType<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.GetComponent<Rigidbody2D>(), bodyB = b.GetComponent<Rigidbody2D>();
                    if (a.gameObject == b.gameObject || (bodyA == null && bodyB == null) || ignored.Contains((a, b)))
                    {
                        continue;
                    }
                    ContactPoint2D[] contacts = Contacts(a, b);
                    if (contacts.Length == 0)
                    {
                        continue;
                    }
                    ContactPoint2D[] reversed = contacts.Select(c => new ContactPoint2D { point = c.point, normal = c.normal * -1, separation = c.separation }).ToArray();
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger)
                    {
                        PushOut(bodyA, bodyB, contacts);
                        PushOut(bodyB, bodyA, reversed);
                    }
                    string phase = touching.Contains((a, b)) ? "Stay" : "Enter";
                    now.Add((a, b));
                    Message(a, b, phase, trigger, contacts);
                    Message(b, a, phase, trigger, reversed);
                }
            }
            foreach (var (a, b) in touching.Where(pair => !now.Contains(pair) && !pair.Item1.gameObject.destroyed && !pair.Item2.gameObject.destroyed))
            {
                Message(a, b, "Exit", a.isTrigger || b.isTrigger, new ContactPoint2D[0]);
                Message(b, a, "Exit", a.isTrigger || b.isTrigger, new ContactPoint2D[0]);
            }
            touching = now;
        }

        // One contact for each pair of overlapping boxes, at the middle of their overlap, seen from a.
        static ContactPoint2D[] Contacts(Collider2D a, Collider2D b)
        {
            var contacts = new List<ContactPoint2D>();
            foreach (var (minA, maxA) in a.Boxes())
            {
                foreach (var (minB, maxB) in b.Boxes())
                {
                    float left = Math.Max(minA.x, minB.x), right = Math.Min(maxA.x, maxB.x);
                    float bottom = Math.Max(minA.y, minB.y), top = Math.Min(maxA.y, maxB.y);
                    if (left >= right || bottom >= top)
                    {
                        continue;
                    }
                    Vector2 toB = (minB + maxB - minA - maxA) / 2;
                    bool acrossX = right - left < top - bottom;
                    contacts.Add(new ContactPoint2D
                    {
                        point = new Vector2((left + right) / 2, (bottom + top) / 2),
                        normal = acrossX ? new Vector2(Math.Sign(toB.x), 0) : new Vector2(0, Math.Sign(toB.y)),
                        separation = -Math.Min(right - left, top - bottom),
                    });
                }
            }
            return contacts.ToArray();
        }

        // A body with gravity is pushed out of a collider without a body, along its deepest contact.
        static void PushOut(Rigidbody2D body, Rigidbody2D other, ContactPoint2D[] contacts)
        {
            // Unlike Unity, which also separates two dynamic bodies and moves bodies whose gravity
            // scale is 0, this stub moves only a body with gravity out of a collider that has no
            // body. Two bodies overlap freely and only receive the messages.
            if (body == null || other != null || body.gravityScale == 0)
            {
                return;
            }
            ContactPoint2D deepest = contacts.OrderBy(c => c.separation).First();
            body.transform.position += (Vector3)(deepest.normal * deepest.separation);
            float into = body.velocity.x * deepest.normal.x + body.velocity.y * deepest.normal.y;
            if (into > 0)
            {
                body.velocity -= deepest.normal * into;
            }
        }

        static void Message(Collider2D receiver, Collider2D other, string phase, bool trigger, ContactPoint2D[] contacts)
        {
            // Unity's Collision2D also carries data such as the other rigidbody and the relative
            // velocity. This one holds only the object, the collider and the contacts.
            object argument = trigger ? other : new Collision2D { gameObject = other.gameObject, collider = other, contacts = contacts };
            foreach (MonoBehaviour script in receiver.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                PlayerLoop.Send(script, (trigger ? "OnTrigger" : "OnCollision") + phase + "2D", argument);
            }
        }
    }
}

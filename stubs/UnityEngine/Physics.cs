// Stand-in for Unity's engine (not Unity): the host's physics, only as far as contacts go. A step
// finds the touching sphere colliders of live GameObjects and sends OnCollisionEnter,
// OnCollisionStay and OnCollisionExit to both sides; it moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>
        /// Spheres closer than this to touching are reported as in contact already, so that a
        /// body resting on another keeps its contact from one step to the next.
        /// </summary>
        private const float ContactOffset = 0.01f;

        private static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        public static void Simulate()
        {
            List<SphereCollider> spheres = new List<SphereCollider>();
            foreach (GameObject go in GameObject.Live)
            {
                SphereCollider sphere = go.GetComponent<SphereCollider>();
                if (sphere != null)
                {
                    spheres.Add(sphere);
                }
            }

            HashSet<(SphereCollider, SphereCollider)> now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < spheres.Count; i++)
            {
                for (int j = i + 1; j < spheres.Count; j++)
                {
                    SphereCollider a = spheres[i];
                    SphereCollider b = spheres[j];
                    if ((a.transform.position - b.transform.position).magnitude >= a.radius + b.radius + ContactOffset)
                    {
                        continue;
                    }
                    bool stay = touching.Remove((a, b)) || touching.Remove((b, a));
                    string message = stay ? "OnCollisionStay" : "OnCollisionEnter";
                    a.gameObject.SendMessage(message, Report(a, b));
                    b.gameObject.SendMessage(message, Report(b, a));
                    now.Add((a, b));
                }
            }

            foreach ((SphereCollider a, SphereCollider b) in touching)
            {
                a.gameObject.SendMessage("OnCollisionExit", new Collision());
                b.gameObject.SendMessage("OnCollisionExit", new Collision());
            }
            touching = now;
        }

        internal static void Reset()
        {
            touching.Clear();
        }

        private static Collision Report(SphereCollider self, SphereCollider other)
        {
            ContactPoint contact = new ContactPoint();
            contact.normal = (self.transform.position - other.transform.position).normalized;
            contact.point = other.transform.position + other.radius * contact.normal;
            contact.thisCollider = self;
            contact.otherCollider = other;
            Collision collision = new Collision();
            collision.contacts = new[] { contact };
            return collision;
        }
    }
}

// Stand-in for Unity's engine (not Unity): a sphere of the given radius around its transform's position.
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        /// <summary>
        /// Ray-sphere intersection. A ray that starts inside the sphere hits nothing, as in Unity.
        /// </summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 fromCenter = ray.origin - this.transform.position;
            float b = Vector3.Dot(fromCenter, ray.direction);
            float c = Vector3.Dot(fromCenter, fromCenter) - this.radius * this.radius;
            float discriminant = b * b - c;
            if (c <= 0 || discriminant < 0)
            {
                return false;
            }
            float distance = -b - (float)Math.Sqrt(discriminant);
            if (distance < 0 || distance > maxDistance)
            {
                return false;
            }
            hitInfo.distance = distance;
            hitInfo.point = ray.origin + distance * ray.direction;
            return true;
        }
    }
}

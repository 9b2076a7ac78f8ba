// Stand-in for Unity's engine (not Unity): the base of colliders.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        /// <summary>
        /// Casts the ray against this collider alone; true, with the hit, when it enters the
        /// collider within maxDistance.
        /// </summary>
        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);
    }
}

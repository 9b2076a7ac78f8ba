// Stand-in for Unity's engine (not Unity): one point of a contact; the normal points from the other
// collider toward this one.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }
}

// Stand-in for Unity's engine (not Unity): where a ray hit a collider.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
    }
}

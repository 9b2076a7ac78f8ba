// Stand-in for Unity's engine (not Unity): a camera, used only for where it stands.
namespace UnityEngine
{
    public class Camera : Component
    {
    }
}

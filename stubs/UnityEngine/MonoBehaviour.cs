// Stand-in for Unity's engine (not Unity): the base of scripts; the host sends them Start, Update,
// OnGUI and the collision messages through GameObject.SendMessage.
namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
    }
}

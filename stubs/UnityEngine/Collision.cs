// Stand-in for Unity's engine (not Unity): what the physics reports to one side of a contact.
namespace UnityEngine
{
    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
    }
}

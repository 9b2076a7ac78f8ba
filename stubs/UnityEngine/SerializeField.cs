// Stand-in for Unity's engine (not Unity): marks a non-public field that the editor saves.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}

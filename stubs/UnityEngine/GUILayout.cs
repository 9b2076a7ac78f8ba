// Stand-in for Unity's engine (not Unity): the GUI is the console, so a label writes its text there.
using System;

namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text)
        {
            Console.WriteLine(text);
        }
    }
}

// Stand-in for Unity's engine (not Unity): random numbers.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>
        /// A random number in [0, 1).
        /// </summary>
        public static float value
        {
            get { return generator.Next(1 << 24) / (float)(1 << 24); }
        }
    }
}

// Stand-in for Unity's engine (not Unity): single-precision math functions.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Exp(float f)
        {
            return (float)Math.Exp(f);
        }

        public static float Acos(float f)
        {
            return (float)Math.Acos(f);
        }

        /// <summary>
        /// With min above max this yields min; Unity's Clamp may yield max.
        /// </summary>
        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}

// Stand-in for Unity's engine (not Unity): the clock, which the host advances.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Seconds since the start of play.
        /// </summary>
        public static float time { get; set; }
    }
}

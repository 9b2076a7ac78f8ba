/*
 * Holds a float array whose length is fixed by the constructor, with an indexer for reading and
 * writing and element-by-element subtraction.
 */
using System;

namespace HairPhysics
{
    /// <summary>
    /// A float vector of any length.
    /// </summary>
    [Serializable]
    public class VectorVL
    {
        private readonly float[] values;

        public VectorVL(int size)
        {
            this.values = new float[size];
        }

        public int size
        {
            get { return this.values.Length; }
        }

        public float this[int i]
        {
            get { return this.values[i]; }
            set { this.values[i] = value; }
        }

        /// <summary>
        /// The result takes a's length, so b must be at least as long as a, and any extra entries
        /// of b are ignored; for example (3, 5) - (1, 1) gives (2, 4).
        /// </summary>
        public static VectorVL operator -(VectorVL a, VectorVL b)
        {
            VectorVL result = new VectorVL(a.size);
            for (int i = 0; i < a.size; i++)
            {
                result[i] = a[i] - b[i];
            }
            return result;
        }
    }
}

/*
 * Wraps a list of quaternions with an indexer, a count and Add; Init must be called first, and
 * copies of the struct share one list.
 */
using System.Collections.Generic;

namespace HairPhysics
{
    public struct Pose
    {
        public List<QuaternionEx> qList;

        public int size
        {
            get
            {
                return qList.Count;
            }
        }

        public QuaternionEx this[int i]
        {
            get
            {
                return qList[i];
            }
            set
            {
                qList[i] = value;
            }
        }

        /// <summary>
        /// Sets only the capacity; entries are appended with Add.
        /// </summary>
        public void Init(int size)
        {
            qList = new List<QuaternionEx>(size);
        }

        public void Init()
        {
            qList = new List<QuaternionEx>();
        }

        public void Add(QuaternionEx q)
        {
            qList.Add(q);
        }
    }
}

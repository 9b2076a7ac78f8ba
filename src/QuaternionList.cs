using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// A serializable list of Unity quaternions, one per particle, as the editor stores a pose.
    /// </summary>
    [Serializable]
    public class QuaternionList
    {
        public List<Quaternion> qList = new List<Quaternion>();

        public Quaternion this[int i]
        {
            get { return this.qList[i]; }
        }

        public void Add(Quaternion q)
        {
            this.qList.Add(q);
        }
    }
}

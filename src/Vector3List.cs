using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// A serializable list of vectors, one per particle, as the editor stores a pose's positions.
    /// </summary>
    [Serializable]
    public class Vector3List
    {
        public List<Vector3> vList = new List<Vector3>();
    }
}

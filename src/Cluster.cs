/*
 * Groups a HairObject's particles by index and derives mass-weighted centers and a moment matrix
 * from them. Initialize sums the mass and computes the rest center c0 from x0.
 * UpdateCurrentCenterPosition computes c from the estimated positions xp. GetMomentMatrix combines
 * both with matrices that each particle has cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    [Serializable]
    public class Cluster
    {
        [SerializeField]
        private HairObject obj = null;
        /// <summary>
        /// Total mass of the member particles; with no indices it is 0, and the center divisions
        /// then give NaN components.
        /// </summary>
        public float mass;
        public Vector3 c;
        public Vector3 c0;
        public Matrix3x3 Eigen;
        public Matrix3x3 R;
        public List<int> particleIndices;

        public Cluster(HairObject obj)
        {
            this.obj = obj;
            this.particleIndices = new List<int>();
        }

        public void Initialize()
        {
            // Must run again whenever x0 or m change, because mass and c0 are cached;
            // ExampleBasedHairObject.CalculateStaticVariables calls it every step for this reason.
            this.Eigen = Matrix3x3.identity;
            this.R = Matrix3x3.identity;

            this.CalculateSumOfMass();
            this.CalculateRestCenterPosition();
        }

        private void CalculateSumOfMass()
        {
            float totalOfMass = 0;

            foreach (int index in this.particleIndices)
            {
                totalOfMass += this.obj.particles[index].m;
            }
            this.mass = totalOfMass;
        }

        private void CalculateRestCenterPosition()
        {
            Vector3 pos = Vector3.zero;

            foreach (int index in this.particleIndices)
            {
                pos += this.obj.particles[index].x0 * this.obj.particles[index].m;
            }
            pos /= this.mass;

            this.c0 = pos;
        }

        public void UpdateCurrentCenterPosition()
        {
            Vector3 pos = Vector3.zero;
            foreach (int index in this.particleIndices)
            {
                pos += this.obj.particles[index].xp * this.obj.particles[index].m;
            }
            pos /= this.mass;
            this.c = pos;
        }

        /// <summary>
        /// Returns Σ(mxx0t + Ae) − M·c·c0ᵀ, where each particle's mxx0t is m·xp·x0ᵀ.
        /// UpdateCurrentCenterPosition and each particle's UpdateMxx0t and UpdateAe must run first,
        /// since this reads what they cache.
        /// </summary>
        public Matrix3x3 GetMomentMatrix()
        {
            Matrix3x3 m1 = new Matrix3x3();
            m1.m00 = this.mass * this.c.x * this.c0.x;
            m1.m01 = this.mass * this.c.x * this.c0.y;
            m1.m02 = this.mass * this.c.x * this.c0.z;
            m1.m10 = this.mass * this.c.y * this.c0.x;
            m1.m11 = this.mass * this.c.y * this.c0.y;
            m1.m12 = this.mass * this.c.y * this.c0.z;
            m1.m20 = this.mass * this.c.z * this.c0.x;
            m1.m21 = this.mass * this.c.z * this.c0.y;
            m1.m22 = this.mass * this.c.z * this.c0.z;
            Matrix3x3 m2 = Matrix3x3.zero;

            foreach (int index in this.particleIndices)
            {
                m2 += this.obj.particles[index].mxx0t;
                m2 += this.obj.particles[index].Ae;
            }

            Matrix3x3 result = m2 - m1;

            return result;
        }
    }
}

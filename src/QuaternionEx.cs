using System;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// A quaternion (x, y, z, w) with w the scalar part, with the operations that the simulation
    /// needs on top of Unity's Quaternion.
    /// </summary>
    [Serializable]
    public struct QuaternionEx
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public QuaternionEx(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionEx zero
        {
            get { return new QuaternionEx(0, 0, 0, 0); }
        }

        public static QuaternionEx identity
        {
            get { return new QuaternionEx(0, 0, 0, 1); }
        }

        public static QuaternionEx Convert(Quaternion q)
        {
            return new QuaternionEx(q.x, q.y, q.z, q.w);
        }

        public Quaternion convert
        {
            get { return new Quaternion(this.x, this.y, this.z, this.w); }
        }

        /// <summary>
        /// The conjugate divided by the squared norm, so that q * q.inverse is the identity.
        /// </summary>
        public QuaternionEx inverse
        {
            get
            {
                float n = DotProduct(this, this);
                return new QuaternionEx(-this.x / n, -this.y / n, -this.z / n, this.w / n);
            }
        }

        public QuaternionEx normalize
        {
            get { return (1.0f / (float)Math.Sqrt(DotProduct(this, this))) * this; }
        }

        /// <summary>
        /// Unit rotation axis; the zero vector when there is no rotation to take it from.
        /// </summary>
        public Vector3 axis
        {
            get { return new Vector3(this.x, this.y, this.z).normalized; }
        }

        /// <summary>
        /// Rotation angle in radians, 2·acos(w), with w clamped to [-1, 1] so that a unit
        /// quaternion whose w rounds past 1 gives 0.
        /// </summary>
        public float angle
        {
            get { return 2.0f * Mathf.Acos(Mathf.Clamp(this.w, -1.0f, 1.0f)); }
        }

        public Matrix3x3 rotationMatrix3x3
        {
            get
            {
                Matrix3x3 m;
                m.m00 = 1 - 2 * (this.y * this.y + this.z * this.z);
                m.m01 = 2 * (this.x * this.y - this.z * this.w);
                m.m02 = 2 * (this.x * this.z + this.y * this.w);
                m.m10 = 2 * (this.x * this.y + this.z * this.w);
                m.m11 = 1 - 2 * (this.x * this.x + this.z * this.z);
                m.m12 = 2 * (this.y * this.z - this.x * this.w);
                m.m20 = 2 * (this.x * this.z - this.y * this.w);
                m.m21 = 2 * (this.y * this.z + this.x * this.w);
                m.m22 = 1 - 2 * (this.x * this.x + this.y * this.y);
                return m;
            }
        }

        /// <summary>
        /// Rotates v by this unit quaternion.
        /// </summary>
        public Vector3 RotateVector(Vector3 v)
        {
            return this.convert * v;
        }

        public static float DotProduct(QuaternionEx a, QuaternionEx b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static QuaternionEx QuaternionFromAxisAndRadian(Vector3 axis, float radian)
        {
            Vector3 v = axis.normalized * (float)Math.Sin(radian * 0.5f);
            return new QuaternionEx(v.x, v.y, v.z, (float)Math.Cos(radian * 0.5f));
        }

        /// <summary>
        /// The shortest rotation taking the direction of from onto that of to. Opposite
        /// directions turn half a circle about an axis perpendicular to from.
        /// </summary>
        public static QuaternionEx QuaternionFromVectors(Vector3 from, Vector3 to)
        {
            from = from.normalized;
            to = to.normalized;
            Vector3 c = Vector3.Cross(from, to);
            float d = Vector3.Dot(from, to);
            if (d < -0.999999f)
            {
                Vector3 side = Vector3.Cross(from, new Vector3(1, 0, 0));
                if (side.magnitude < 0.001f)
                {
                    side = Vector3.Cross(from, new Vector3(0, 1, 0));
                }
                return QuaternionFromAxisAndRadian(side, (float)Math.PI);
            }
            return new QuaternionEx(c.x, c.y, c.z, 1.0f + d).normalize;
        }

        /// <summary>
        /// The unit quaternion of a rotation matrix, taken from its largest diagonal term for
        /// precision.
        /// </summary>
        public static QuaternionEx QuaternionFromRotationMatrix(Matrix3x3 m)
        {
            float trace = m.m00 + m.m11 + m.m22;
            float s;
            if (trace > 0)
            {
                s = 2.0f * (float)Math.Sqrt(trace + 1.0f);
                return new QuaternionEx((m.m21 - m.m12) / s, (m.m02 - m.m20) / s, (m.m10 - m.m01) / s, 0.25f * s);
            }
            if (m.m00 > m.m11 && m.m00 > m.m22)
            {
                s = 2.0f * (float)Math.Sqrt(1.0f + m.m00 - m.m11 - m.m22);
                return new QuaternionEx(0.25f * s, (m.m01 + m.m10) / s, (m.m02 + m.m20) / s, (m.m21 - m.m12) / s);
            }
            if (m.m11 > m.m22)
            {
                s = 2.0f * (float)Math.Sqrt(1.0f + m.m11 - m.m00 - m.m22);
                return new QuaternionEx((m.m01 + m.m10) / s, 0.25f * s, (m.m12 + m.m21) / s, (m.m02 - m.m20) / s);
            }
            s = 2.0f * (float)Math.Sqrt(1.0f + m.m22 - m.m00 - m.m11);
            return new QuaternionEx((m.m02 + m.m20) / s, (m.m12 + m.m21) / s, 0.25f * s, (m.m10 - m.m01) / s);
        }

        public static QuaternionEx operator *(QuaternionEx a, QuaternionEx b)
        {
            return Convert(a.convert * b.convert);
        }

        public static QuaternionEx operator *(float s, QuaternionEx q)
        {
            return new QuaternionEx(s * q.x, s * q.y, s * q.z, s * q.w);
        }

        public static QuaternionEx operator +(QuaternionEx a, QuaternionEx b)
        {
            return new QuaternionEx(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        }
    }
}

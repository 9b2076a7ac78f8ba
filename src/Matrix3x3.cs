/*
 * Provides the 3×3 float matrix used in shape matching, where ExtractRotation turns a cluster's
 * moment matrix into its nearest rotation. Its Jacobi sweeps start from the eigenvector basis that
 * the caller keeps between calls. Every operator is built from Row, Column and Columns, so results
 * are assembled column by column and products are row-by-column dot products.
 */
using System;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// A 3×3 matrix, mRC being row R and column C.
    /// </summary>
    [Serializable]
    public struct Matrix3x3
    {
        public float m00;
        public float m01;
        public float m02;
        public float m10;
        public float m11;
        public float m12;
        public float m20;
        public float m21;
        public float m22;

        public static Matrix3x3 zero
        {
            get { return new Matrix3x3(); }
        }

        public static Matrix3x3 identity
        {
            get
            {
                Matrix3x3 m = new Matrix3x3();
                m.m00 = m.m11 = m.m22 = 1;
                return m;
            }
        }

        /// <summary>
        /// The rotation R of the polar decomposition a = R·S. eigenvectors holds the eigenvectors
        /// of aᵀa as columns: Jacobi sweeps start from them (one-sided, on the columns of a·V) and
        /// leave the new ones there for the next call. R takes the two main eigenvectors v1, v2 to
        /// a·v1 and a·v2 made unit, and v1 × v2 to their cross product, so it stays a rotation
        /// when a is flat or mirrors.
        /// </summary>
        public static Matrix3x3 ExtractRotation(Matrix3x3 a, ref Matrix3x3 eigenvectors)
        {
            // Gram-Schmidt on the stored basis, with the third axis rebuilt as a cross product,
            // keeps V orthonormal and right-handed even if the stored columns have drifted.
            Vector3 v0 = eigenvectors.Column(0).normalized;
            Vector3 v1 = (eigenvectors.Column(1) - Vector3.Dot(eigenvectors.Column(1), v0) * v0).normalized;
            Vector3[] v = { v0, v1, Vector3.Cross(v0, v1) };
            // b holds the columns of a·V, and each sweep applies the same rotation to the columns
            // of b and V, so b = a·V stays true throughout.
            Vector3[] b = { a * v[0], a * v[1], a * v[2] };

            for (int sweep = 0; sweep < 10; sweep++)
            {
                bool rotated = false;
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        float alpha = Vector3.Dot(b[p], b[p]);
                        float beta = Vector3.Dot(b[q], b[q]);
                        float gamma = Vector3.Dot(b[p], b[q]);
                        // alpha and beta are squared column lengths and gamma their dot product,
                        // so the test skips a pair that is already orthogonal relative to its own
                        // size.
                        if (Math.Abs(gamma) <= 1e-6f * (float)Math.Sqrt(alpha * beta))
                        {
                            continue;
                        }
                        rotated = true;
                        // Jacobi rotation that zeroes gamma, with t the smaller tangent root so
                        // the turn is at most 45°. Example: alpha = beta = 1 and gamma = 0.5 give
                        // zeta = 0, t = 1 and c = s = 1/√2, after which the new dot product is
                        // cs(alpha − beta) + (c² − s²)gamma = 0.
                        float zeta = (beta - alpha) / (2 * gamma);
                        float t = (zeta >= 0 ? 1 : -1) / (Math.Abs(zeta) + (float)Math.Sqrt(1 + zeta * zeta));
                        float c = 1 / (float)Math.Sqrt(1 + t * t);
                        float s = c * t;
                        Vector3 bp = b[p];
                        b[p] = c * bp - s * b[q];
                        b[q] = s * bp + c * b[q];
                        Vector3 vp = v[p];
                        v[p] = c * vp - s * v[q];
                        v[q] = s * vp + c * v[q];
                    }
                }
                // Stops once a full sweep over the pairs (0,1), (0,2) and (1,2) finds nothing to
                // rotate, with at most 10 sweeps.
                if (!rotated)
                {
                    break;
                }
            }
            // The refined basis is written back so the next call starts close to convergence.
            eigenvectors = Columns(v[0], v[1], v[2]);

            // k is the shortest column of a·V, the direction that a squashes most. That column is
            // dropped and rebuilt from the cross product, which is what handles a flat or
            // mirroring a.
            int k = 0;
            for (int n = 1; n < 3; n++)
            {
                if (b[n].magnitude < b[k].magnitude)
                {
                    k = n;
                }
            }
            // Cyclic order keeps (v[i], v[j], v[i] × v[j]) right-handed. For example, k = 0 gives
            // i = 1 and j = 2.
            int i = (k + 1) % 3;
            int j = (k + 2) % 3;
            Vector3 ui = b[i] / b[i].magnitude;
            // Removes the ui component from b[j], so the target basis is orthonormal even when a
            // shears.
            Vector3 uj = b[j] - Vector3.Dot(b[j], ui) * ui;
            uj /= uj.magnitude;
            // R = U·Vᵀ with both bases orthonormal and right-handed, so its determinant is +1.
            return Columns(ui, uj, Vector3.Cross(ui, uj)) * Columns(v[i], v[j], Vector3.Cross(v[i], v[j])).transpose;
        }

        public Matrix3x3 transpose
        {
            get { return Columns(this.Row(0), this.Row(1), this.Row(2)); }
        }

        private Vector3 Row(int r)
        {
            switch (r)
            {
                case 0: return new Vector3(this.m00, this.m01, this.m02);
                case 1: return new Vector3(this.m10, this.m11, this.m12);
                default: return new Vector3(this.m20, this.m21, this.m22);
            }
        }

        private Vector3 Column(int c)
        {
            switch (c)
            {
                case 0: return new Vector3(this.m00, this.m10, this.m20);
                case 1: return new Vector3(this.m01, this.m11, this.m21);
                default: return new Vector3(this.m02, this.m12, this.m22);
            }
        }

        /// <summary>
        /// Fills the matrix column by column from the given vectors, so every field is assigned.
        /// </summary>
        private static Matrix3x3 Columns(Vector3 c0, Vector3 c1, Vector3 c2)
        {
            Matrix3x3 m;
            m.m00 = c0.x; m.m01 = c1.x; m.m02 = c2.x;
            m.m10 = c0.y; m.m11 = c1.y; m.m12 = c2.y;
            m.m20 = c0.z; m.m21 = c1.z; m.m22 = c2.z;
            return m;
        }

        public static Matrix3x3 operator +(Matrix3x3 a, Matrix3x3 b)
        {
            return Columns(a.Column(0) + b.Column(0), a.Column(1) + b.Column(1), a.Column(2) + b.Column(2));
        }

        public static Matrix3x3 operator -(Matrix3x3 a, Matrix3x3 b)
        {
            return Columns(a.Column(0) - b.Column(0), a.Column(1) - b.Column(1), a.Column(2) - b.Column(2));
        }

        public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
        {
            // Column c of the product is a applied to column c of b.
            return Columns(a * b.Column(0), a * b.Column(1), a * b.Column(2));
        }

        public static Vector3 operator *(Matrix3x3 a, Vector3 v)
        {
            return new Vector3(Vector3.Dot(a.Row(0), v), Vector3.Dot(a.Row(1), v), Vector3.Dot(a.Row(2), v));
        }
    }
}

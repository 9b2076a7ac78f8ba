/*
 * Unit tests that check the rotation and matrix helpers against one another and against known
 * values, then run whole scenes to bound particle angular velocity. Rotations are compared by what
 * they do to a sample vector, through Near, rather than by their components. The last test drives
 * a scene frame by frame while turning the head, and checks every particle after each Frame call.
 */
using System;
using HairPhysicsExample;
using UnityEngine;
using Xunit;

namespace HairPhysics.Tests
{
    /// <summary>
    /// The rules under the jobs: the quaternion and matrix math, and the angular velocity that
    /// the hair objects take from turning particles.
    /// </summary>
    public class RuleTests
    {
        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares by the length of the difference, with a 1e-4 tolerance, and puts both
            // vectors in the failure message.
            Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void QuaternionEx_ComposesRotatesAndConverts()
        {
            QuaternionEx a = QuaternionEx.QuaternionFromAxisAndRadian(new Vector3(0, 0, 1), (float)Math.PI / 2);
            QuaternionEx b = QuaternionEx.QuaternionFromAxisAndRadian(new Vector3(1, 2, 3), 0.8f);
            Vector3 v = new Vector3(0.3f, -1, 2);

            // A quarter turn about z takes x to y.
            Near(new Vector3(0, 1, 0), a.RotateVector(new Vector3(1, 0, 0)));
            // The product composes right to left, so b applies first and then a.
            Near(a.RotateVector(b.RotateVector(v)), (a * b).RotateVector(v));
            Near(v, (b.inverse * b).RotateVector(v));
            Near(b.RotateVector(v), b.rotationMatrix3x3 * v);
            // The round trip through the matrix may return q or -q, and both rotate v the same
            // way.
            Near(b.RotateVector(v), QuaternionEx.QuaternionFromRotationMatrix(b.rotationMatrix3x3).RotateVector(v));
        }

        [Fact]
        public void QuaternionFromVectors_TakesTheShortestWayEvenWhenOpposite()
        {
            Vector3 from = new Vector3(1, 0, 0);
            // The last target is exactly opposite from, so any perpendicular axis gives the needed
            // half turn.
            foreach (Vector3 to in new[] { new Vector3(0, 2, 0), new Vector3(-1, 0.5f, 0.2f), new Vector3(-1, 0, 0) })
            {
                QuaternionEx q = QuaternionEx.QuaternionFromVectors(from, to);
                // The first target has length 2, so the unit result is compared with
                // to.normalized.
                Near(to.normalized, q.RotateVector(from));
                // For the opposite target the expected angle is acos(-1), which is pi, checked to
                // 3 decimal places.
                Assert.Equal(Math.Acos(Vector3.Dot(from, to.normalized)), q.angle, 3);
            }
        }

        [Fact]
        public void AxisAndAngle_RecoverTheRotationAndStayFiniteAtIdentity()
        {
            QuaternionEx q = QuaternionEx.QuaternionFromAxisAndRadian(new Vector3(0, 3, 4), 0.7f);
            // Axis (0,3,4) has length 5, so it comes back normalized as (0,0.6,0.8).
            Near(new Vector3(0, 0.6f, 0.8f), q.axis);
            Assert.Equal(0.7f, q.angle, 4);

            // A w just over 1 lies outside [-1,1], yet the angle must read 0 and the axis must not
            // be NaN.
            QuaternionEx past = new QuaternionEx(0, 0, 0, 1.0000001f);
            Assert.Equal(0f, past.angle);
            Assert.False(float.IsNaN(past.axis.x));
        }

        [Fact]
        public void ExtractRotation_FindsTheRotationOfStretchedMirroredAndFlatMatrices()
        {
            QuaternionEx rotation = QuaternionEx.QuaternionFromAxisAndRadian(new Vector3(1, 1, 0), 1.1f);
            Matrix3x3 r = rotation.rotationMatrix3x3;
            Matrix3x3 stretch = Matrix3x3.identity;
            stretch.m00 = 3;
            stretch.m01 = stretch.m10 = 0.5f;
            Matrix3x3 mirror = Matrix3x3.identity;
            mirror.m22 = -0.01f;
            Matrix3x3 flat = Matrix3x3.identity;
            flat.m22 = 0;

            Vector3 v = new Vector3(0.2f, 0.5f, -1);
            // A symmetric stretch, a slight mirror in z and a flattening to rank 2 are each put
            // after r, and the recovered rotation must act on v as r does.
            foreach (Matrix3x3 s in new[] { stretch, mirror, flat })
            {
                Matrix3x3 eigenvectors = Matrix3x3.identity;
                Matrix3x3 found = Matrix3x3.ExtractRotation(r * s, ref eigenvectors);
                Near(r * v, found * v);
            }
        }

        [Fact]
        public void MatrixVLInverse_PivotsPastAZeroDiagonal()
        {
            // Entry [0,0] stays zero, so elimination must exchange rows; the determinant is 22, so
            // m is invertible.
            MatrixVL m = new MatrixVL(3, 3);
            m[0, 1] = 2;
            m[1, 0] = 1;
            m[1, 2] = 3;
            m[2, 2] = 4;
            m[2, 0] = 5;
            MatrixVL product = m * m.inverse;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Assert.Equal(i == j ? 1 : 0, product[i, j], 5);
                }
            }
        }

        [Theory]
        [InlineData("HairObject")]
        [InlineData("SmoothlyTransitableHairObject")]
        public void AngularVelocity_StaysSmallWhenParticlesTurnPastAQuarter(string hairClass)
        {
            Scene scene = JobTests.Play(hairClass, 0);
            for (int frame = 1; frame <= 60; frame++)
            {
                // AngleAxis takes degrees, so the head passes a quarter turn at frame 30 and
                // reaches 180 degrees at frame 60.
                scene.head.rotation = Quaternion.AngleAxis(3 * frame, new Vector3(0, 1, 0));
                scene.Frame();
                foreach (OrientedParticle op in scene.particles)
                {
                    Assert.True(op.w.magnitude < 30, hairClass + " frame " + frame + ": w = " + op.w.magnitude);
                }
            }
        }
    }
}

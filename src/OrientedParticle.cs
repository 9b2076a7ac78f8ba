/*
 * Holds one particle's simulation state and the steps the hair solver runs for each particle:
 * velocity from force, predicted position and orientation, collision push-out, velocity
 * reflection, and writing the result back to the transform. Contacts are cached from the physics
 * collision callbacks and used by the collision and velocity steps. UpdateMxx0t and UpdateAe cache
 * the matrices that Cluster.GetMomentMatrix sums, so they must run after the estimated pose is
 * computed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    public class OrientedParticle : MonoBehaviour, IComparable<OrientedParticle>
    {
        public float m = 0.01f;                                         // mass

        public Vector3 x = Vector3.zero;                                // position
        public Vector3 v = Vector3.zero;                                // velocity
        public Vector3 f = Vector3.zero;                                // force

        public Vector3 x0 = Vector3.zero;                               // rest state position
        public Vector3 v0 = Vector3.zero;                               // velocity(actually always zero vector)
        public Vector3 xp = Vector3.zero;                               // estimated position
        public QuaternionEx q = QuaternionEx.identity;                  // orientation
        public QuaternionEx q0 = QuaternionEx.identity;                 // rest orientation
        public QuaternionEx qp = QuaternionEx.identity;                 // estimated orientation

        public Vector3 w = Vector3.zero;                                // angular velocity
        public Matrix3x3 Ae = Matrix3x3.identity;

        public Matrix3x3 mxx0t = Matrix3x3.identity;

        private float rx;
        private float ry;
        private float rz;

        public int mainClusterIndex;

        private List<ContactPoint> contacts;
        public List<Vector3> xgs;

        /// <summary>
        /// Each enter and stay callback replaces the list with the current contacts, and exit
        /// clears it, so only the latest reported contacts are used.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            this.contacts = new List<ContactPoint>();
            foreach (ContactPoint contact in collision.contacts)
            {
                this.contacts.Add(contact);
            }
        }

        public void OnCollisionStay(Collision collision)
        {
            this.contacts = new List<ContactPoint>();
            foreach (ContactPoint contact in collision.contacts)
            {
                this.contacts.Add(contact);
            }
        }

        public void OnCollisionExit(Collision collision)
        {
            this.contacts = new List<ContactPoint>();
        }

        public void Initialize()
        {
            this.contacts = new List<ContactPoint>();
            this.InitializeRadii();
            this.InitializeTransform();
        }

        public void CalculateVelocity(float dt)
        {
            // Explicit Euler step; m must not be zero.
            this.v += this.f * dt / this.m;
        }

        public void CalculateEstimatedPosition(float dt)
        {
            this.xp = this.x + this.v * dt;

            float radian = this.w.magnitude;
            // Below 0.001 rad/s the orientation is kept as it is, which also avoids dividing by a
            // near-zero magnitude for the axis. Example: w = (0,2,0) and dt = 0.01 give axis
            // (0,1,0) and angle 0.02 rad, applied before the current orientation.
            if (radian <= 0.001f)
            {
                this.qp = this.q;
            }
            else
            {
                Vector3 axis = this.w / radian;
                float angle = radian * dt;
                QuaternionEx qd = QuaternionEx.QuaternionFromAxisAndRadian(axis, angle);
                this.qp = qd * this.q;
            }
        }

        public void ProjectCollisionConstraints(float dt)
        {
            float stiffness = 1.0f;
            // With an AnimatedParticle present, push-out is scaled by 1 − effect. With the default
            // 0.8, a hit at distance 0.01 with radius 0.03 moves xp by 0.2·0.02 = 0.004 along the
            // normal.
            AnimatedParticle ap = this.gameObject.GetComponent<AnimatedParticle>();
            if (ap != null)
            {
                stiffness -= ap.effect;
            }

            foreach (ContactPoint c in this.contacts)
            {
                Collider other = c.otherCollider;
                SphereCollider sc = c.thisCollider as SphereCollider;
                float radius = sc != null ? sc.radius : this.rx;

                // Push out of other colliders along the contact normal
                Ray ray = new Ray(this.xp, -c.normal);
                RaycastHit hit;
                // Casts from the estimated position into the other collider up to the particle's
                // radius. A hit at distance d moves the particle out by (radius − d) along the
                // normal. Without a SphereCollider the fallback radius from InitializeRadii is used.
                bool success = other.Raycast(ray, out hit, radius);
                if (success)
                {
                    float distance = hit.distance;
                    this.xp += stiffness * (radius - distance) * c.normal;
                }
            }
        }

        public void CorrectVelocity(float dt)
        {
            foreach (ContactPoint c in contacts)
            {
                // cosTheta is the speed into the surface, and adding twice it along the normal
                // reverses that part of the velocity. Example: v = (0,−1,0) with normal (0,1,0)
                // gives cosTheta = 1, and v becomes (0,1,0).
                float cosTheta = -Vector3.Dot(this.v, c.normal);
                // On relative velocity, Colliding
                if (cosTheta > 0.0f)
                {
                    this.v += 2 * cosTheta * c.normal;
                }
            }
        }

        public void FinalizeUpdate()
        {
            // Only x and q reach the transform; the estimated values are not written here.
            this.transform.position = this.x;
            this.transform.rotation = this.q.convert;
        }

        private void InitializeRadii()
        {
            // rx, ry and rz are always equal: the sphere radius, or 0.03 when the collider is not
            // a SphereCollider.
            SphereCollider sc = this.collider as SphereCollider;

            if (sc != null)
            {
                this.rx = sc.radius;
                this.ry = sc.radius;
                this.rz = sc.radius;
            }
            else
            {
                float r = 0.03f;
                this.rx = r;
                this.ry = r;
                this.rz = r;
            }
        }

        private void InitializeTransform()
        {
            this.x0 = this.transform.position;
            this.q0 = QuaternionEx.Convert(this.transform.rotation);

            this.x = this.x0;
            this.q = this.q0;
        }

        /// <summary>
        /// Stores the outer product m·xp·x0ᵀ, the term for this particle that
        /// Cluster.GetMomentMatrix sums.
        /// </summary>
        public void UpdateMxx0t()
        {
            Vector3 xpM = this.xp * this.m;
            this.mxx0t.m00 = xpM.x * this.x0.x;
            this.mxx0t.m01 = xpM.x * this.x0.y;
            this.mxx0t.m02 = xpM.x * this.x0.z;
            this.mxx0t.m10 = xpM.y * this.x0.x;
            this.mxx0t.m11 = xpM.y * this.x0.y;
            this.mxx0t.m12 = xpM.y * this.x0.z;
            this.mxx0t.m20 = xpM.z * this.x0.x;
            this.mxx0t.m21 = xpM.z * this.x0.y;
            this.mxx0t.m22 = xpM.z * this.x0.z;
        }

        public void UpdateAe()
        {
            // The diagonal entries are 0.2·m·r² per axis, multiplied by the rotation from the rest
            // orientation to the estimated one. Example: m = 0.01 and r = 0.03 give 1.8e-6 on each
            // diagonal entry before the rotation.
            Matrix3x3 temp = Matrix3x3.identity;
            QuaternionEx qd = this.qp * this.q0.inverse;
            Matrix3x3 rd = qd.rotationMatrix3x3;
            float cor = this.m * 0.2f;
            temp.m00 = this.rx * this.rx * cor;
            temp.m11 = this.ry * this.ry * cor;
            temp.m22 = this.rz * this.rz * cor;
            this.Ae = temp * rd;
        }

        public int CompareTo(OrientedParticle op)
        {
            // Orders particles by GameObject name with string comparison, so "P10" sorts before
            // "P2".
            return this.name.CompareTo(op.name);
        }
    }
}

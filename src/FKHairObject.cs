/*
 * Adds a forward-kinematics description to a hair chain: a reference direction and start position,
 * a segment length per particle, a rotation per segment relative to the previous segment's
 * direction, and a world orientation per particle. InitializeEditor records the bind pose in local
 * space. Initialize turns it into world orientations and segment lengths.
 * UpdateRestStateOfParticlesUsingFKParams then rebuilds each particle's rest position and
 * orientation from these vectors; rotationVector must be filled before it is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    public class FKHairObject : HairObject
    {
        [SerializeField]
        private List<Vector3>   positionVectorEditor;
        [SerializeField]
        private List<Quaternion> orientationVectorEditor = null;
        [SerializeField]
        protected Vector3 referenceDirection;
        [SerializeField]
        protected Vector3 referencePosition;

        /// <summary>
        /// Each of the three vectors holds one entry per particle; the last entry of lengthVector
        /// is 0 because the tip has no outgoing segment.
        /// </summary>
        protected List<float> lengthVector;                // size n
        protected List<QuaternionEx> rotationVector;            // size n
        protected List<QuaternionEx> orientationVector;         // size n

        public override void InitializeEditor()
        {
            base.InitializeEditor();
            // Default value
            this.referenceDirection = Vector3.zero;
            this.referencePosition = Vector3.zero;
            this.referenceDirection.x = 1;

            this.RegisterBindPoseEditor();
        }

        protected void RegisterBindPoseEditor()
        {
            int nParticles = this.particles.Count;
            this.positionVectorEditor = new List<Vector3>();
            this.orientationVectorEditor = new List<Quaternion>();

            for (int i = 0; i < nParticles; ++i)
            {
                OrientedParticle op = this.particles[i];

                Vector3 pos = op.transform.localPosition;
                Quaternion q = op.transform.localRotation;
                q = checkQuaternion(q);

                this.positionVectorEditor.Add(pos);
                this.orientationVectorEditor.Add(q);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.RegisterBindPose();
        }

        /// <summary>
        /// Walks the chain from referencePosition. Each particle's rest position is the current
        /// point; then rotationVector[i] turns the running direction, and the point moves on by
        /// lengthVector[i]. Example: direction (1,0,0), identity rotations and lengths of 0.1 give
        /// rest positions (0,0,0), (0.1,0,0) and (0.2,0,0) from a zero reference position.
        /// </summary>
        protected void UpdateRestStateOfParticlesUsingFKParams()
        {
            Vector3 referenceDirection = this.referenceDirection;
            Vector3 referencePosition = this.referencePosition;

            for (int i = 0, nParticles = this.particles.Count; i < nParticles; ++i)
            {
                OrientedParticle op = this.particles[i];

                // Rotation
                float length = this.lengthVector[i];
                QuaternionEx q = this.rotationVector[i];
                q = q.normalize;

                // Update orientation
                op.x0 = referencePosition;
                op.q0 = this.orientationVector[i].normalize;

                // Update angle and reference
                Vector3 dir = q.RotateVector(referenceDirection).normalized;
                Vector3 nextWorldPos = referencePosition + dir * length;

                referenceDirection = dir;
                referencePosition = nextWorldPos;
            }
        }

        protected void RegisterBindPose()
        {
            this.lengthVector = new List<float>();
            this.orientationVector = new List<QuaternionEx>();
            List<Vector3> worldPosVector = new List<Vector3>();

            int nParticles = this.particles.Count;

            // Positions, orientations
            for (int i = 0; i < nParticles; i++)
            {
                OrientedParticle op = this.particles[i];

                // Position
                Vector3 tempPos = op.transform.position;
                // The stored local position is applied only to read its world value under the
                // current parent, and the earlier world position is then put back; the rotation
                // below works the same way.
                op.transform.localPosition = this.positionVectorEditor[i];
                Vector3 worldPos = op.transform.position;
                op.transform.position = tempPos;

                // Orientation
                Quaternion tempQ = op.transform.rotation;
                op.transform.localRotation = this.orientationVectorEditor[i];
                Quaternion worldQ = op.transform.rotation;
                worldQ = checkQuaternion(worldQ);
                op.transform.rotation = tempQ;

                worldPosVector.Add(worldPos);
                this.orientationVector.Add(QuaternionEx.Convert(worldQ));
            }

            // Length
            for (int i = 0; i < nParticles - 1; i++)
            {
                Vector3 cPos = worldPosVector[i];
                Vector3 nPos = worldPosVector[i + 1];

                float joinLength = (nPos - cPos).magnitude;

                this.lengthVector.Add(joinLength);
            }
            this.lengthVector.Add(0); // length of the tip = 0
        }

        public static QuaternionEx pivotQuaternion
        {
            get { return QuaternionEx.identity; }
        }

        /// <summary>
        /// Returns q or −q, whichever has a non-negative dot product with the identity, so equal
        /// rotations are stored with one sign and can be blended or compared. Example: a quaternion
        /// with a negative dot product is negated, which still gives the same rotation.
        /// </summary>
        protected static Quaternion checkQuaternion(Quaternion q)
        {
            QuaternionEx qEx = QuaternionEx.Convert(q);
            float product = QuaternionEx.DotProduct(qEx, pivotQuaternion);
            if (product < 0)
            {
                return (-1.0f * qEx).convert;
            }
            return q;
        }

        protected static QuaternionEx checkQuaternion(QuaternionEx q)
        {
            float product = QuaternionEx.DotProduct(q, pivotQuaternion);
            if (product < 0)
            {
                return -1.0f * q;
            }
            return q;
        }
    }

}

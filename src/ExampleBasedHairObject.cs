/*
 * Drives the rest shape of an FK hair chain by blending a set of example poses. In the editor,
 * AddPoseEditor captures the particle transforms as three parallel records: each segment's
 * rotation relative to the previous segment's direction, the local rotations, and the local
 * positions. Initialize turns every record into a Pose, its flat descriptor and an orientation
 * list, with weight 1 on pose 0 and 0 on the rest. Each ProjectConstraints call updates the
 * weights, blends descriptors and orientations, passes the result to the FK parameters and
 * rebuilds particle rest states and cluster values. Only then does it run the base projection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    public class ExampleBasedHairObject : FKHairObject
    {
        /// <summary>
        /// The three editor lists are parallel: entry k of each belongs to pose k, and
        /// AddPoseEditor and DeletePoseEditor change all three together.
        /// </summary>
        [SerializeField]
        private List<QuaternionList>   posesEditor = null;
        [SerializeField]
        public  List<QuaternionList>   orientationsEditor = null;
        [SerializeField]
        private List<Vector3List>      positionsEditor = null;

        /// <summary>
        /// Holds one weight per registered pose. Its Count is nPoses, and the blending loops use it
        /// to index poses, descriptors and orientations, so all four lists must stay the same
        /// length.
        /// </summary>
        public  List<float>      weights;
        protected List<Pose>              poses;
        protected List<VectorVL>          descriptors;
        protected List<List<QuaternionEx>> orientations;
        public int nPosesEditor
        {
            get
            {
                return this.posesEditor.Count;
            }
        }

        /// <summary>
        /// Records the current transforms as pose 0 at once, so the editor lists are never empty
        /// after this.
        /// </summary>
        public override void InitializeEditor()
        {
            base.InitializeEditor();

            this.posesEditor = new List<QuaternionList>();
            this.orientationsEditor = new List<QuaternionList>();
            this.positionsEditor = new List<Vector3List>();

            this.AddPoseEditor();
        }

        /// <summary>
        /// Writes the stored local positions and rotations back onto the particle transforms; each
        /// stored list needs at least as many entries as there are particles.
        /// </summary>
        public virtual void SetRegisteredPoseEditor(int index)
        {
            if (index >= this.posesEditor.Count)
            {
                Debug.Log("Invalid index of pose.");
                return;
            }
            for (int i = 0, nParticles = this.particles.Count; i < nParticles; ++i)
            {
                OrientedParticle op = this.particles[i];
                op.transform.localPosition = this.positionsEditor[index].vList[i];
                op.transform.localRotation = this.orientationsEditor[index][i];
            }
        }

        public virtual void AddPoseEditor()
        {
            QuaternionList   currentPose = this.GetCurrentPoseEditor();
            QuaternionList   currentOrientation  = this.GetCurrentOrientationsEditor();

            this.posesEditor.Add(currentPose);
            this.orientationsEditor.Add(currentOrientation);

            Vector3List currentPosition = new Vector3List();
            for (int i = 0; i < this.particles.Count; i++)
            {
                OrientedParticle op = this.particles[i];
                currentPosition.vList.Add(op.transform.localPosition);
            }
            this.positionsEditor.Add(currentPosition);
        }

        /// <summary>
        /// Always keeps at least one pose, because Initialize and the blending treat pose 0 as the
        /// reference.
        /// </summary>
        public virtual void DeletePoseEditor()
        {
            if (this.posesEditor.Count <= 1)
            {
                Debug.Log("Nothing to do.");
                return;
            }
            this.posesEditor.RemoveAt(this.posesEditor.Count - 1);
            this.orientationsEditor.RemoveAt(this.orientationsEditor.Count - 1);
            this.positionsEditor.RemoveAt(this.positionsEditor.Count - 1);
        }

        /// <summary>
        /// Walks the chain in local space. Each entry is the rotation from the previous segment's
        /// direction to the next one, starting from referenceDirection, so the pose stores bends
        /// rather than absolute directions.
        /// </summary>
        protected QuaternionList GetCurrentPoseEditor()
        {
            // Reference direction
            Vector3 referenceDirection = this.referenceDirection;
            int nParticles = this.particles.Count;

            QuaternionList pose = new QuaternionList();

            for (int i = 0; i < nParticles - 1; i++)
            {
                OrientedParticle op0 = this.particles[i];
                OrientedParticle op1 = this.particles[i + 1];

                Vector3 worldDirection = op1.transform.localPosition - op0.transform.localPosition;
                Vector3 direction = worldDirection.normalized;
                Quaternion q = QuaternionEx.QuaternionFromVectors(referenceDirection, direction).convert;
                q = FKHairObject.checkQuaternion(q);
                pose.Add(q);

                referenceDirection = direction;
            }

            int lastParticleIndex = nParticles - 1;
            // The tip has no outgoing segment, so it repeats the previous entry to give one entry
            // per particle. This needs at least two particles, or the index is out of range.
            pose.Add(pose[lastParticleIndex - 1]);

            return pose;
        }

        protected QuaternionList GetCurrentOrientationsEditor()
        {
            int nParticles = this.particles.Count;
            QuaternionList pose = new QuaternionList();

            for (int i = 0; i < nParticles; i++)
            {
                OrientedParticle op = this.particles[i];
                Quaternion q = op.transform.localRotation;
                q = FKHairObject.checkQuaternion(q);
                pose.Add(q);
            }

            return pose;
        }

        protected int nPoses
        {
            get
            {
                return this.weights.Count;
            }
        }

        protected override void Initialize()
        {

            // Pose 0 is placed on the transforms before base.Initialize runs, so the transforms
            // match the first registered pose while it runs.
            this.SetRegisteredPoseEditor(0);

            base.Initialize();

            this.weights = new List<float>();
            this.poses = new List<Pose>();
            this.descriptors = new List<VectorVL>();
            this.orientations = new List<List<QuaternionEx>>();

            Pose pose;
            // register all poses
            for (int poseIndex = 0; poseIndex < this.posesEditor.Count; ++poseIndex)
            {
                pose = new Pose();
                pose.Init(this.posesEditor[poseIndex].qList.Count);
                for (int i = 0; i < this.posesEditor[poseIndex].qList.Count; i++)
                {
                    Quaternion q = this.posesEditor[poseIndex][i];
                    pose.Add(QuaternionEx.Convert(q));
                }

                this.poses.Add(pose);
                this.descriptors.Add(CalculateDescriptorFromPose(pose));

                // register all orientations (all should be the same)
                List<QuaternionEx> orientation = new List<QuaternionEx>();
                for (int i = 0; i < this.orientationsEditor[poseIndex].qList.Count; i++) {
                    Quaternion q = this.orientationsEditor[poseIndex][i];
                    orientation.Add(QuaternionEx.Convert(q));
                }
                this.orientations.Add(orientation);
                this.weights.Add(0.0f);
            }

            // Starts fully in pose 0 until the weights are changed.
            this.weights[0] = 1.0f;
        }

        public override void ProjectConstraints(float dt, int stiffness)
        {
            // The order matters: weights come first, then the blended descriptor is renormalized
            // into a Pose and the FK parameters are replaced. Rest positions and orientations are
            // rebuilt from them, and clusters recompute mass and rest centers from the new x0
            // before base.ProjectConstraints uses them.
            this.UpdateWeights();
            VectorVL interpolatedDescriptor = this.CalculateInterpolatedDescriptor();
            Pose interpolatedPose = CalculatePoseFromDescriptor(interpolatedDescriptor);
            List<QuaternionEx> interpolatedOrientation = this.CalculateInterpolatedOrientations();
            this.UpdateFKParamsWithNewPose(interpolatedPose, interpolatedOrientation);
            this.UpdateRestStateOfParticlesUsingFKParams();
            this.CalculateStaticVariables();
            base.ProjectConstraints(dt, stiffness);
        }

        protected void CalculateStaticVariables()
        {
            foreach (Cluster c in this.clusters)
            {
                c.Initialize();
            }
        }

        /// <summary>
        /// Adds the live shape as a new pose with weight 0, so it has no effect until the weights
        /// change.
        /// </summary>
        public virtual void AddPose()
        {
            Pose currentPose = this.GetCurrentPose();
            VectorVL currentDescriptor = CalculateDescriptorFromPose(currentPose);
            List<QuaternionEx> currentOrientation = this.GetCurrentOrientations();

            this.poses.Add(currentPose);
            this.descriptors.Add(currentDescriptor);
            this.orientations.Add(currentOrientation);
            this.weights.Add(0);
        }

        public virtual void DeletePose()
        {
            if (this.nPoses <= 1)
            {
                Debug.Log("Nothing to do.");
                return;
            }

            this.poses.RemoveAt(this.poses.Count - 1);
            this.descriptors.RemoveAt(this.descriptors.Count - 1);
            this.orientations.RemoveAt(this.orientations.Count - 1);
            this.weights.RemoveAt(this.weights.Count - 1);
        }

        /// <summary>
        /// Copies the pose's quaternions into a new rotationVector but keeps the given orientations
        /// list itself as orientationVector.
        /// </summary>
        protected void UpdateFKParamsWithNewPose(Pose pose, List<QuaternionEx> orientations)
        {
            this.rotationVector = new List<QuaternionEx>();
            for (int i = 0; i < pose.size; i++)
            {
                this.rotationVector.Add(pose.qList[i]);
            }
            this.orientationVector = orientations;
        }

        /// <summary>
        /// Empty here, so the weights keep their Initialize values unless set elsewhere; it is
        /// virtual so a derived class can set them each step.
        /// </summary>
        protected virtual void UpdateWeights()
        {

        }

        /// <summary>
        /// Blends the poses one quaternion at a time. Each group of 4 floats is a quaternion, and
        /// the groups are summed with the pose weights after any that lie opposite pose 0's are
        /// flipped. Example: weights 0.5 and 0.5 on q and −q would sum to zero without the flip;
        /// with it they sum to q. The result is not normalized here; CalculatePoseFromDescriptor
        /// does that.
        /// </summary>
        protected VectorVL CalculateInterpolatedDescriptor()
        {
            VectorVL ret = new VectorVL(this.descriptors[0].size);

            for (int index = 0; index < this.descriptors[0].size / 4; index++)
            {
                QuaternionEx v0;
                v0.x = this.descriptors[0][index * 4];
                v0.y = this.descriptors[0][index * 4 + 1];
                v0.z = this.descriptors[0][index * 4 + 2];
                v0.w = this.descriptors[0][index * 4 + 3];

                for (int i = 0; i < this.nPoses; i++)
                {
                    VectorVL v = this.descriptors[i];
                    QuaternionEx v1;
                    QuaternionEx v2;
                    v1.x = ret[index * 4];
                    v1.y = ret[index * 4 + 1];
                    v1.z = ret[index * 4 + 2];
                    v1.w = ret[index * 4 + 3];
                    v2.x = v[index * 4];
                    v2.y = v[index * 4 + 1];
                    v2.z = v[index * 4 + 2];
                    v2.w = v[index * 4 + 3];

                    float dot = QuaternionEx.DotProduct(v2, v0);
                    bool flipSign = dot < 0;
                    if (flipSign)
                    {
                        v2 = -1.0f * v2;
                    }

                    v1 += this.weights[i] * v2;

                    ret[index * 4] = v1.x;
                    ret[index * 4 + 1] = v1.y;
                    ret[index * 4 + 2] = v1.z;
                    ret[index * 4 + 3] = v1.w;
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the same sign-aligned weighted sum as the descriptor blend to each particle's
        /// orientation across poses, then normalizes each result.
        /// </summary>
        protected List<QuaternionEx> CalculateInterpolatedOrientations()
        {
            List<QuaternionEx> ret = new List<QuaternionEx>();

            for (int i = 0, nParticles = this.particles.Count; i < nParticles; i++)
            {
                QuaternionEx q = QuaternionEx.zero;
                QuaternionEx q0 = this.orientations[0][i];
                for (int j = 0; j < this.nPoses; j++)
                {
                    QuaternionEx q1 = this.orientations[j][i];
                    if (QuaternionEx.DotProduct(q0, q1) < 0)
                    {
                        q1 = -1.0f * q1;
                    }
                    q += this.weights[j] * q1;
                }
                ret.Add(q.normalize);
            }

            return ret;
        }

        /// <summary>
        /// Runtime version of GetCurrentPoseEditor that uses the simulated positions x instead of
        /// transforms, so a pose added during play reflects the current simulated shape.
        /// </summary>
        protected Pose GetCurrentPose()
        {
            // Reference direction
            Vector3 referenceDirection = this.referenceDirection;
            int nParticles = this.particles.Count;

            Pose pose = new Pose();
            pose.Init(nParticles);

            for (int i = 0; i < nParticles - 1; i++)
            {
                OrientedParticle op0 = this.particles[i];
                OrientedParticle op1 = this.particles[i + 1];

                Vector3 worldDirection = op1.x - op0.x;
                Vector3 direction = worldDirection.normalized;
                QuaternionEx q = QuaternionEx.QuaternionFromVectors(referenceDirection, direction);
                q = FKHairObject.checkQuaternion(q);
                pose.Add(q);

                referenceDirection = direction;
            }

            int lastParticleIndex = nParticles - 1;
            pose.Add(pose.qList[lastParticleIndex - 1]);

            return pose;
        }

        protected List<QuaternionEx> GetCurrentOrientations()
        {
            int nParticles = this.particles.Count;
            List<QuaternionEx> orientations = new List<QuaternionEx>();

            for (int i = 0; i < nParticles; i++)
            {
                OrientedParticle op = this.particles[i];
                orientations.Add(FKHairObject.checkQuaternion(op.q));
            }

            return orientations;
        }

        /// <summary>
        /// The descriptor length must be a multiple of 4. Each quaternion is normalized because the
        /// blended sum is generally not unit length.
        /// </summary>
        protected static Pose CalculatePoseFromDescriptor(VectorVL descriptor)
        {
            int nParticles = descriptor.size / 4;
            Pose pose = new Pose();
            pose.Init(nParticles);

            for (int i = 0; i < nParticles; i++)
            {
                QuaternionEx q1;
                q1.x = descriptor[i * 4];
                q1.y = descriptor[i * 4 + 1];
                q1.z = descriptor[i * 4 + 2];
                q1.w = descriptor[i * 4 + 3];
                pose.Add(q1.normalize);
            }
            return pose;
        }

        /// <summary>
        /// Flattens quaternion i into slots 4i to 4i+3 in x, y, z, w order, the layout the other
        /// two descriptor methods read.
        /// </summary>
        protected static VectorVL CalculateDescriptorFromPose(Pose pose)
        {
            int nParticles = pose.size;
            VectorVL descriptor = new VectorVL(nParticles * 4);

            for (int i = 0; i < nParticles; i++)
            {
                descriptor[i * 4]     = pose.qList[i].x;
                descriptor[i * 4 + 1] = pose.qList[i].y;
                descriptor[i * 4 + 2] = pose.qList[i].z;
                descriptor[i * 4 + 3] = pose.qList[i].w;
            }
            return descriptor;
        }
    }
}

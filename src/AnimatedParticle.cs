/*
 * Computes a target position and orientation for a particle that follows another transform,
 * attached, by keeping the offset and relative rotation it had at a reference moment. In the
 * editor, InitializeEditor turns on a multi-pose mode when the parent has a
 * ViewDependentHairObject, and AddPoseEditor then records the local transforms of both objects for
 * each pose. Initialize must run before any GetAnimated call. It turns those records, or the
 * current transforms in single-pose mode, into world-space offsets, orientations and inverse
 * attached rotations. GetAnimatedPosition and GetAnimatedOrientation then reapply how far attached
 * has rotated, and in multi-pose mode they blend the poses with the parent's weights list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    public class AnimatedParticle : MonoBehaviour
    {
        /// <summary>
        /// True only after InitializeEditor found a ViewDependentHairObject on the parent; every
        /// method below uses it to choose the per-pose lists over the single-pose fields.
        /// </summary>
        [SerializeField]
        private bool isViewDependent = false;
        [SerializeField]
        private ViewDependentHairObject obj = null;
        /// <summary>
        /// The four serialized lists hold one local-space entry per recorded pose, and entry i of
        /// each belongs to the same pose; AddPoseEditor and DeletePoseEditor keep them the same
        /// length.
        /// </summary>
        [SerializeField]
        private List<Vector3> positionList;
        [SerializeField]
        private List<Quaternion> orientationList;
        [SerializeField]
        private List<Vector3> attachedPositionList;
        [SerializeField]
        private List<Quaternion> attachedOrientationList;

        public Transform attached;
        /// <summary>
        /// OrientedParticle.ProjectCollisionConstraints scales collision push-out by 1 − effect, so
        /// the default 0.8 keeps 20% of it.
        /// </summary>
        public float effect = 0.8f;

        /// <summary>
        /// Single-pose state written by Initialize: the world offset from attached, this particle's
        /// world rotation, and the inverse of attached's world rotation at that moment.
        /// </summary>
        private Vector3         offset;
        private QuaternionEx    initialParentOrientationInverse;
        private QuaternionEx    initialOrientation;

        private List<Vector3>       offsetList;
        private List<QuaternionEx>  initialParentOrientationInverseList;
        private List<QuaternionEx>  initialOrientationList;

        public void InitializeEditor()
        {
            this.obj = this.transform.parent.GetComponent<ViewDependentHairObject>();
            if (this.obj != null)
            {
                this.isViewDependent = true;
                this.positionList = new List<Vector3>();
                this.orientationList = new List<Quaternion>();
                this.attachedPositionList = new List<Vector3>();
                this.attachedOrientationList = new List<Quaternion>();
            }
        }

        public void AddPoseEditor()
        {
            if (this.isViewDependent)
            {
                this.positionList.Add(this.transform.localPosition);
                this.orientationList.Add(this.transform.localRotation);
                this.attachedPositionList.Add(this.attached.transform.localPosition);
                this.attachedOrientationList.Add(this.attached.transform.localRotation);
            }
        }

        /// <summary>
        /// Drops the last recorded pose from all four lists together; the lists must not be empty.
        /// </summary>
        public void DeletePoseEditor()
        {
            if (this.isViewDependent)
            {
                this.positionList.RemoveAt(this.positionList.Count - 1);
                this.orientationList.RemoveAt(this.orientationList.Count - 1);
                this.attachedPositionList.RemoveAt(this.attachedPositionList.Count - 1);
                this.attachedOrientationList.RemoveAt(this.attachedOrientationList.Count - 1);
            }
        }

        public void Initialize()
        {
            if (this.isViewDependent)
            {
                this.offsetList = new List<Vector3>();
                this.initialParentOrientationInverseList = new List<QuaternionEx>();
                this.initialOrientationList = new List<QuaternionEx>();

                // For each pose, a transform briefly takes that pose's local value so its world
                // value can be read under the current parents, then gets its earlier world value
                // back, so the scene is left unchanged.
                for (int i = 0, nPoses = this.positionList.Count; i < nPoses; i++)
                {
                    Vector3 tempPos = this.transform.position;
                    this.transform.localPosition = this.positionList[i];
                    Vector3 worldPosition         = this.transform.position;
                    this.transform.position = tempPos;

                    tempPos = this.attached.transform.position;
                    this.attached.transform.localPosition = this.attachedPositionList[i];
                    Vector3 worldAttachedPosition         = this.attached.transform.position;
                    this.attached.transform.position = tempPos;

                    Quaternion tempQ = this.transform.rotation;
                    this.transform.localRotation = this.orientationList[i];
                    Quaternion worldOrientation   = this.transform.rotation;
                    this.transform.rotation = tempQ;
                    tempQ = this.attached.transform.rotation;
                    this.attached.transform.localRotation = this.attachedOrientationList[i];
                    Quaternion worldAttachedOrientation   = this.attached.transform.rotation;
                    this.attached.transform.rotation = tempQ;

                    // The offset and inverse rotation are kept in world space so the GetAnimated
                    // methods can rotate the offset by how far attached has turned since this
                    // pose.
                    Vector3 worldOffset = worldPosition - worldAttachedPosition;
                    QuaternionEx worldAttachedOrientationEx = QuaternionEx.Convert(worldAttachedOrientation);
                    QuaternionEx initialParentOrientationInverse = worldAttachedOrientationEx.inverse;

                    this.offsetList.Add(worldOffset);
                    this.initialOrientationList.Add(QuaternionEx.Convert(worldOrientation));
                    this.initialParentOrientationInverseList.Add(initialParentOrientationInverse);
                }
            }
            else
            {
                this.offset = this.transform.position - this.attached.position;
                this.initialOrientation = QuaternionEx.Convert(this.transform.rotation);
                this.initialParentOrientationInverse = QuaternionEx.Convert(this.attached.rotation).inverse;
            }
        }

        public Vector3 GetAnimatedPosition()
        {
            if (this.isViewDependent)
            {
                List<float> weights = this.obj.weights;
                Vector3 pos = Vector3.zero;
                for (int i = 0; i < weights.Count; i++)
                {
                    // For each pose, attached's current rotation times the inverse of its rotation
                    // in that pose gives how far it has turned, and that turn rotates the stored
                    // offset. The results are summed with the parent's weights. The loop runs to
                    // weights.Count, so there must be at least that many recorded poses.
                    QuaternionEx interpolatedOrientation = QuaternionEx.Convert(attached.rotation) * this.initialParentOrientationInverseList[i];
                    Vector3 interpolatedPosition = this.attached.position + interpolatedOrientation.RotateVector(this.offsetList[i]);

                    pos += weights[i] * interpolatedPosition;
                }
                return pos;
            }
            else
            {
                // If attached has not rotated since Initialize, the product is the identity and
                // the result is attached.position + offset, so the first separation is carried
                // along with attached.
                QuaternionEx worldOrientation = QuaternionEx.Convert(this.attached.rotation) * this.initialParentOrientationInverse;
                Vector3 pos = this.attached.position + worldOrientation.RotateVector(this.offset);

                return pos;
            }
        }

        public QuaternionEx GetAnimatedOrientation()
        {
            if (this.isViewDependent)
            {
                List<float> weights = this.obj.weights;
                QuaternionEx q = QuaternionEx.zero;
                for (int i = 0; i < weights.Count; i++)
                {
                    QuaternionEx interpolatedOrientation = QuaternionEx.Convert(attached.rotation) * this.initialParentOrientationInverseList[i];
                    QuaternionEx temp = interpolatedOrientation * this.initialOrientationList[i];
                    // q and −q are the same rotation. Each term is flipped into the hemisphere of
                    // the running sum so that terms of opposite sign don't cancel. The sum starts
                    // at zero, so the first term is never flipped.
                    if (QuaternionEx.DotProduct(q, temp) < 0)
                    {
                        temp = -1.0f * temp;
                    }
                    q += weights[i] * temp;
                }
                return q.normalize;
            }
            else
            {
                // Not normalized here, unlike the blended branch.
                QuaternionEx q = QuaternionEx.Convert(attached.rotation) * this.initialParentOrientationInverse * this.initialOrientation;
                return q;
            }
        }
    }
}

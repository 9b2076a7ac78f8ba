/*
 * Chooses example-pose weights from where the camera sits relative to a root transform, and
 * supplies a gusting wind force. Each pose added in the editor is paired with a key direction: the
 * unit root-to-camera vector in the root's local frame at that moment. Every frame UpdateWeights
 * recomputes that vector, ViewDependenceManager turns its angle to each key direction into
 * Gaussian weights, and the inherited band smoothing runs on the result. WindManager stands apart
 * and returns a force whose strength pulses over time and whose direction is jittered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    [System.Serializable]
    class ViewDependenceManager
    {
        #region inherited methods

        /// <summary>
        /// Unit vectors, one per pose added through the editor methods, index-aligned with
        /// influences.
        /// </summary>
        public List<Vector3> keyDirections;
        /// <summary>
        /// Width in radians of each direction's Gaussian. Every caller passes 1.
        /// </summary>
        public List<float> influences;

        public ViewDependenceManager()
        {
            keyDirections = new List<Vector3>();
            influences = new List<float>();
        }

        public int nKeyDirections { get { return keyDirections.Count; } }

        #endregion
        #region public methods

        public void AddKeyDirection(Vector3 direction, float influence = 1f)
        {
            keyDirections.Add(direction.normalized);
            influences.Add(influence);
        }

        public void DeleteKeyDirection()
        {
            if (nKeyDirections == 0)
            {
                Debug.Log("Cannot delete key view directions any more.");
                return;
            }

            keyDirections.RemoveAt(keyDirections.Count - 1);
            influences.RemoveAt(influences.Count - 1);
        }

        /// <summary>
        /// Poses 1..n-1 get exp(-(angle/influence)²) from their key direction, e.g. 1 at 0 rad and
        /// about 0.37 at 1 rad with influence 1. Pose 0 gets 1 minus their sum, so keyDirections[0]
        /// is never compared and takes the weight when the view is far from every other key.
        /// Returns an empty list when there are no directions.
        /// </summary>
        public List<float> GetWeights(Vector3 currentDirection)
        {
            currentDirection = currentDirection.normalized;
            List<float> ret = new List<float>(nKeyDirections);

            if (nKeyDirections == 0)
            {
                Debug.Log("Nothing to do.");
                return ret;
            }

            bool naive = false;
            bool norm = true;

            if (naive)
            {
            }
            else if (norm)
            {
                List<float> list = new List<float>();
                for (int i = 1; i < nKeyDirections; i++)
                {
                    var dir = keyDirections[i];
                    float influence = influences[i];
                    float result = Mathf.Clamp(Vector3.Dot(dir, currentDirection), -1f, 1f);
                    float angle = Mathf.Acos(result);

                    float _weight = Mathf.Exp(-(angle * angle / (influence * influence)));

                    list.Add(_weight);
                }

                //noramlize
                float sum0 = 0f;
                for (int i = 0; i < list.Count; i++)
                {
                    sum0 += list[i];
                }
                // The weights are scaled only when their total exceeds 1. E.g. 0.8 and 0.6 sum to
                // 1.4 and become about 0.571 and 0.429, leaving 0 for pose 0.
                if (sum0 > 1.0f)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i] /= sum0;
                    }
                    sum0 = 1.0f;
                }
                ret.Add((1.0f - sum0));
                for (int i = 0; i < list.Count; i++)
                {
                    ret.Add(list[i]);
                }
            }


            return ret;
        }

        #endregion
    }

    [System.Serializable]
    public class WindManager
    {
        public float speed;
        public Vector3 direction;
        public float noise;

        public WindManager()
        {
            direction = new Vector3(1, 0, 0);
        }

        /// <summary>
        /// Strength (1 + sin 4t)·speed·0.1 swings between 0 and 0.2·speed with a period of π/2 ≈
        /// 1.57 s. Each direction component gets its own offset in [-noise, noise] before
        /// normalizing, so every call returns a new random direction.
        /// </summary>
        public Vector3 getForce()
        {
            var s = (1f + Mathf.Sin(Time.time * 4)) * speed * 0.1f;
            var x = direction.x + r() * noise;
            var y = direction.y + r() * noise;
            var z = direction.z + r() * noise;
            var dir = new Vector3(x, y, z).normalized;
            return s * dir;
        }

        private float r()
        {
            return 2 * (Random.value - 0.5f);
        }
    }

    public class ViewDependentHairObject : SmoothlyTransitableHairObject
    {
        #region inherited methods

        [SerializeField]
        ViewDependenceManager manager;
        public Camera targetCamera;

        public Transform rootTransform;

        /// <summary>
        /// Takes the object tagged MainCamera and starts an empty direction list. This must run
        /// before AddPoseEditor, which reads targetCamera and manager; rootTransform must also be
        /// set.
        /// </summary>
        public override void InitializeEditor()
        {
            targetCamera = GameObject.FindWithTag("MainCamera").camera;
            manager = new ViewDependenceManager();
            base.InitializeEditor();
        }

        /// <summary>
        /// Adds a pose, a pose slot on every animated particle and the current camera direction as
        /// a key direction with influence 1, giving one key direction per pose added here.
        /// </summary>
        public override void AddPoseEditor()
        {
            base.AddPoseEditor();

            foreach (AnimatedParticle kp in animParticles)
            {
                kp.AddPoseEditor();
            }

            //also add to view reference
            var fromRootToCamera = (this.targetCamera.transform.position - rootTransform.position).normalized;
            
            // Rotating by the inverse root rotation gives the camera direction in the root's
            // frame, so turning root and camera together leaves it unchanged.
            // GetCurrentViewDirection computes it the same way, so the two compare directly.
            QuaternionEx rootQ = QuaternionEx.Convert(rootTransform.rotation);
            var rootQi = rootQ.inverse;
            Vector3 fromRootToCameraInRootCoordinate = rootQi.RotateVector(fromRootToCamera);
            
            this.manager.AddKeyDirection(
                fromRootToCameraInRootCoordinate, 
                1f);
        }
        /// <summary>
        /// Same as AddPoseEditor, except the camera position comes from the argument instead of
        /// targetCamera. It calls the inherited AddPoseEditor, so targetCamera adds no second
        /// direction.
        /// </summary>
        public void AddPoseWithCameraPositionEditor(Vector3 position)
        {
            base.AddPoseEditor();

            foreach (AnimatedParticle kp in animParticles)
            {
                kp.AddPoseEditor();
            }

            //also add to view reference
            var fromRootToCamera = (position - rootTransform.position).normalized;

            QuaternionEx rootQ = QuaternionEx.Convert(rootTransform.rotation);
            var rootQi = rootQ.inverse;
            Vector3 fromRootToCameraInRootCoordinate = rootQi.RotateVector(fromRootToCamera);

            this.manager.AddKeyDirection(
                fromRootToCameraInRootCoordinate,
                1f);
        }
        public override void DeletePoseEditor()
        {
            // Keeps at least one key direction, which GetWeights always treats as pose 0.
            if (manager.nKeyDirections <= 1)
            {
                Debug.Log("Nothing to do.");
                return;
            }

            base.DeletePoseEditor();

            foreach (AnimatedParticle kp in animParticles)
            {
                kp.DeletePoseEditor();
            }

            this.manager.DeleteKeyDirection();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Replaces the inherited weight source with the view-based one instead of calling it. Band
        /// and velocity-weight updates follow in the same order as the parent.
        /// </summary>
        protected override void UpdateWeights()
        {
            if (nPoses == 1)
            {
                weights[0] = minWeights[0] = maxWeights[0] = weightsForVelocity[0] = 1.0f;
                return;
            }

            //if def pose switch, return def
            if (engine.switchOff)
            {
                // When switchOff is set, pose 0 takes all weight and every band collapses onto
                // these values.
                weights[0] = minWeights[0] = maxWeights[0] = weightsForVelocity[0] = 1.0f;
                for (int i = 1; i < nPoses; i++)
                {
                    weights[i] = minWeights[i] = maxWeights[i] = weightsForVelocity[i] = 0;
                }
                return;
            }

            var viewDirection = GetCurrentViewDirection();
            // This assigns a new list with one entry per key direction. The band updates index it
            // by pose, so key directions and poses must match in count.
            weights = manager.GetWeights(viewDirection);

            if (smooth)
            {
                UpdateMinWeights();
                UpdateMaxWeights();

                //smoothing weights
                UpdateWeightsForVelocity();
            }
        }

        /// <summary>
        /// Returns the unit vector from root to camera in the root's local frame, computed as in
        /// AddPoseEditor.
        /// </summary>
        private Vector3 GetCurrentViewDirection()
        {
            var fromRootToCamera = (this.targetCamera.transform.position - rootTransform.position).normalized;
            QuaternionEx rootQ = QuaternionEx.Convert(rootTransform.rotation);
            
            var rootQi = rootQ.inverse;
            Vector3 fromRootToCameraInRootCoordinate = rootQi.RotateVector(fromRootToCamera);

            return fromRootToCameraInRootCoordinate;
        }

        #endregion
    }
}

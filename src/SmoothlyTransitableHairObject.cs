/*
 * Blends hair rest shapes from example poses and, when smooth is on, runs an extra shadow solve
 * each step to soften pose switches. Each frame UpdateWeights gets the target weights and widens
 * per-pose bands (minWeights, maxWeights) that always contain them and slowly close in. It then
 * fits the current pose onto the pose descriptors and pushes that fit inside the bands to get
 * weightsForVelocity. ProjectConstraints solves first with weightsForVelocity, stores the results
 * and restores the particle estimates, then solves again with the real weights.
 * ApplyEstimatedPositions takes positions from the second solve and velocities from the first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    public class SmoothlyTransitableHairObject : ExampleBasedHairObject
    {
        #region inherited methods

        #region stuffs

        /// <summary>
        /// Maps a descriptor offset from descriptors[0] to least-squares coefficients for poses
        /// 1..nPoses-1. It is rebuilt by UpdateStaticMatrixForProjection whenever the pose count
        /// changes.
        /// </summary>
        protected MatrixVL staticMatrixForProjection;
        /// <summary>
        /// Lower band per pose. It drops to a lower weight at once and otherwise rises toward the
        /// weight at rate blend, so it never exceeds the current weight.
        /// </summary>
        protected List<float> minWeights;
        /// <summary>
        /// Upper band per pose, the mirror of minWeights, so it never falls below the current
        /// weight.
        /// </summary>
        protected List<float> maxWeights;
        /// <summary>
        /// Fraction of the gap a band closes per update. At 0.01 a gap of 1.0 is still about
        /// 0.99^100 ≈ 0.37 after 100 updates.
        /// </summary>
        public float blend = 0.01f;

        /// <summary>
        /// Weights used by the shadow solve and so by the velocities. UpdateWeightsForVelocity
        /// replaces this with a new list each update.
        /// </summary>
        protected List<float> weightsForVelocity;

        /// <summary>
        /// When false, the bands, the shadow solve and the stored shadow results are all skipped,
        /// and velocities come from the main solve.
        /// </summary>
        public bool smooth = true;

        /// <summary>
        /// Shadow-solve estimates, one per particle in particle order. ApplyEstimatedPositions
        /// reads them only when smooth is true.
        /// </summary>
        protected List<Vector3> positionsForVelocity;
        protected List<QuaternionEx> orientationsForVelocity;

        #endregion

        public override void AddPoseEditor()
        {
            base.AddPoseEditor();
        }

        public override void DeletePoseEditor()
        {
            base.DeletePoseEditor();
        }

        public virtual void OnGUI()
        {
        }

        /// <summary>
        /// Each per-pose list gets a zero entry so its length follows nPoses. The projection matrix
        /// is then rebuilt for the new pose count.
        /// </summary>
        public override void AddPose()
        {
            base.AddPose();

            minWeights.Add(0f);
            maxWeights.Add(0f);
            weightsForVelocity.Add(0f);

            UpdateStaticMatrixForProjection();
        }

        public override void DeletePose()
        {
            // At least one pose always remains. The per-pose lists drop their last entry to stay
            // in step.
            if (nPoses <= 1)
            {
                Debug.Log("Nothing to do.");
                return;
            }

            base.DeletePose();

            minWeights.RemoveAt(minWeights.Count - 1);
            maxWeights.RemoveAt(maxWeights.Count - 1);
            weightsForVelocity.RemoveAt(weightsForVelocity.Count - 1);

            UpdateStaticMatrixForProjection();
        }


        protected override void Initialize()
        {
            minWeights = new List<float>();
            maxWeights = new List<float>();
            weightsForVelocity = new List<float>();

            base.Initialize();

            // The lists hold one zero per pose counted after base.Initialize. The matrix is built
            // only once they exist.
            for (int i = 0; i < nPoses; i++)
            {
                minWeights.Add(0);
                maxWeights.Add(0);
                weightsForVelocity.Add(0);
            }

            UpdateStaticMatrixForProjection();
        }

        public override void ProjectConstraints(float dt, int stiffness)
        {
            UpdateWeights();

            if (smooth)
            {
                positionsForVelocity = new List<Vector3>();
                orientationsForVelocity = new List<QuaternionEx>();
                {
                    //backup stuffs
                    var tmpWeights = weights;
                    // Snapshot of every particle's predicted position and orientation, so the
                    // shadow solve can be undone afterwards.
                    List<Vector3> tmpXp = new List<Vector3>();
                    List<QuaternionEx> tmpQp = new List<QuaternionEx>();
                    for (int i = 0; i < particles.Count; i++)
                    {
                        tmpXp.Add(particles[i].xp);
                        tmpQp.Add(particles[i].qp);
                    }

                    ///
                    //step 0: smooth weights
                    weights = weightsForVelocity;


                    ///
                    //step 1: calculate a interpolated pose (and its FK param)
                    //Calculate parameters of Forward kinematics
                    VectorVL interpolatedDescriptor = CalculateInterpolatedDescriptor();
                    // This runs on weightsForVelocity, because weights was pointed at that list
                    // just above. The assignment shares the list and does not copy it.
                    Pose interpolatedPose = CalculatePoseFromDescriptor(interpolatedDescriptor);

                    //Calculate the interpolated (blended) orientation
                    List<QuaternionEx> blendedOrientations = CalculateInterpolatedOrientations();

                    ///
                    //step 2: calculate the rest state according to the pose and the parameters
                    UpdateFKParamsWithNewPose(interpolatedPose, blendedOrientations);
                    UpdateRestStateOfParticlesUsingFKParams();

                    ///
                    CalculateStaticVariables();
                    //step 3: predict another positions and orientations
                    for (int i = 0; i < stiffness; i++)
                    {
                        // Same projection sequence as the main solve below, run stiffness times.
                        ProjectCollisionConstraints(dt);
                        ProjectElasticConstraints(dt);
                        ProjectTorsionResistanceConstraints(dt);

                        ProjectDistanceConstraints(dt);
                        ProjectAnimationConstraints(dt);
                    }


                    ///
                    //save it, and restore estimates
                    weights = tmpWeights; //restore weights

                    // Shadow results are kept for the velocity step. Each particle then gets its
                    // snapshot back, so the main solve starts from the same estimates as the
                    // shadow solve did.
                    for (int i = 0; i < particles.Count; i++)
                    {
                        positionsForVelocity.Add(particles[i].xp);
                        orientationsForVelocity.Add(particles[i].qp);

                        particles[i].xp = tmpXp[i];
                        particles[i].qp = tmpQp[i];
                    }
                }
            }


            //step 0: calculate a interpolated pose (and its FK param)
            //Calculate parameters of Forward kinematics
            {

                // Main solve with the real weights, restored above when smooth is on. Its xp and
                // qp become the new state.
                VectorVL interpolatedDescriptor = CalculateInterpolatedDescriptor();
                Pose interpolatedPose = CalculatePoseFromDescriptor(interpolatedDescriptor);

                //Calculate the interpolated (blended) orientation
                List<QuaternionEx> blendedOrientations = CalculateInterpolatedOrientations();

                //step 1: calculate the rest state according to the pose and the parameters
                UpdateFKParamsWithNewPose(interpolatedPose, blendedOrientations);
                UpdateRestStateOfParticlesUsingFKParams();
            }

            CalculateStaticVariables();
            
            //step 2: calculate collision, etc, with above rest state
            for (int i = 0; i < stiffness; i++)
            {
                ProjectCollisionConstraints(dt);
                ProjectElasticConstraints(dt);
                ProjectTorsionResistanceConstraints(dt);

                ProjectDistanceConstraints(dt);
                ProjectAnimationConstraints(dt);
            }
        }

        public override void ApplyEstimatedPositions(float dt)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                var p = particles[i];

                //velocity
                if (smooth)
                {
                    // Velocity comes from the shadow-solve position, while x below still takes xp
                    // from the main solve.
                    p.v = (positionsForVelocity[i] - p.x) / dt;
                }
                else
                {
                    p.v = (p.xp - p.x) / dt;
                }

                p.x = p.xp;

                //orientation
                QuaternionEx qp;
                if (smooth)
                    qp = orientationsForVelocity[i];
                else
                    qp = p.qp;

                QuaternionEx qq = p.q.inverse;

                //calculate angluar vel before normalization of quaternions
                //since rotation is very small, qp can become -q
                //so we do DotProduct with q here
                float dot = QuaternionEx.DotProduct(qp, p.q);
                // q and -q are the same rotation. Flipping qp when the dot is negative makes qd
                // the short rotation rather than one near a full turn.
                if (dot < 0) { qp = -1f * qp; }

                //we assume that difference of rotation is very small
                QuaternionEx qd = qp * qq;
                Vector3 axis = qd.axis;
                float angle = qd.angle;


                // Below 0.0001 the angular velocity is set to zero. Otherwise it is angle/dt about
                // the axis, e.g. 0.01 rad over dt 0.02 gives 0.5 rad/s.
                if (angle < 0.0001f)
                    p.w = Vector3.zero;
                else
                    p.w = angle / dt * axis;

                // The stored orientation always comes from the main solve's qp, even when the
                // angular velocity used the shadow one.
                p.q = p.qp.normalize;
            }
        }

        #endregion
        #region override methods

        protected override void UpdateWeights()
        {
            // With a single pose, all four lists are pinned to 1. This also keeps
            // GetNormalizedWeights away from its division by weights.Count - 1, which would be 0.
            if (nPoses == 1)
            {
                weights[0] = minWeights[0] = maxWeights[0] = weightsForVelocity[0] = 1.0f;
                return;
            }

            base.UpdateWeights();

            // Bands must be updated before UpdateWeightsForVelocity, which pulls weights into
            // them.
            if (smooth)
            {
                UpdateMinWeights();
                UpdateMaxWeights();

                //smoothing weights
                UpdateWeightsForVelocity();
            }
        }

        #endregion

        /// <summary>
        /// Keeps minWeights[i] ≤ weights[i]. E.g. min 0.2, weight 0.6, blend 0.01 gives 0.01·0.6 +
        /// 0.99·0.2 = 0.204, while a weight of 0.1 resets min to 0.1.
        /// </summary>
        protected void UpdateMinWeights()
        {
            for (int i = 0; i < minWeights.Count; i++)
            {
                if (minWeights[i] > weights[i])
                {
                    minWeights[i] = weights[i];
                }
                else
                {
                    minWeights[i] = blend * weights[i] + (1f - blend) * minWeights[i];
                }
            }
        }

        /// <summary>
        /// Mirror of UpdateMinWeights that keeps maxWeights[i] ≥ weights[i]. A weight dropping from
        /// 1 to 0 leaves max at 0.99 after one update.
        /// </summary>
        protected void UpdateMaxWeights()
        {
            for (int i = 0; i < maxWeights.Count; i++)
            {
                if (maxWeights[i] < weights[i])
                {
                    maxWeights[i] = weights[i];
                }
                else
                {
                    maxWeights[i] = blend * weights[i] + (1f - blend) * maxWeights[i];
                }
            }
        }

        protected void UpdateWeightsForVelocity()
        {
            //update weights for v
            var w = GetProjectedWeightsForVelocity();
            // GetNormalizedWeights changes the fresh list in place and returns that same list.
            //assign new weights for velocity
            weightsForVelocity = GetNormalizedWeights(w);
        }

        /// <summary>
        /// Coefficients c = P·(indicator - descriptors[0]) are for poses 1..n-1, and pose 0 gets 1
        /// - Σc. The weights therefore sum to 1, and Σ wᵢ·descriptors[i] is the least-squares fit
        /// of the current pose's descriptor. Entries may be negative or above 1; the band clamp
        /// comes later.
        /// </summary>
        protected List<float> GetProjectedWeightsForVelocity()
        {
            //calculate actual projected weights
            
            float d = 1f;
            
            Pose currentPose = GetCurrentPose();
           
            VectorVL indicator = CalculateDescriptorFromPose(currentPose);

            VectorVL descriptor = descriptors[0];
            
            VectorVL currentWeights = staticMatrixForProjection * (indicator - descriptor);

            // calculate temp weight (this is not normalized!)
            for (int i = 0; i < currentWeights.size; i++)
            {
                d -= currentWeights[i];
            }


            List<float> ret = new List<float>();
            ret.Add(d);
            for (int i = 0; i < currentWeights.size; i++)
            {
                ret.Add(currentWeights[i]);
            }

            return ret;
        }

        /// <summary>
        /// Each round takes the weight farthest outside its [min, max] band, removes 1/20 of that
        /// error from it and spreads the same amount equally over the others, so the sum stays the
        /// same up to rounding. E.g. with two weights, a first weight of 0.5 in band [0, 0.3] has
        /// error 0.2, so it loses 0.01 and the second gains 0.01. The loop stops at a worst error
        /// of 0.001 or less, or after 10000 rounds.
        /// </summary>
        protected List<float> GetNormalizedWeights(List<float> weights)
        {
            float step = 20f;
            int limit = 10000;

            int cnt = 0;
            while (cnt++ < limit)
            {
                List<float> errors = GetErrors(weights, minWeights, maxWeights);

                int i = GetIndexOfMax(errors);
                float error = errors[i];

                float wChange = error / step;
                float wChangeAll = wChange / (weights.Count - 1);

                if (Mathf.Abs(error) <= 0.001f)
                {
                    break;
                }

                for (int j = 0; j < weights.Count; j++)
                {
                    if (j == i)
                        weights[j] -= wChange;
                    else
                        weights[j] += wChangeAll;
                }
            }




            return weights;
        }

        private static List<float> GetErrors(List<float> vec, List<float> min, List<float> max)
        {
            List<float> ret = new List<float>(vec.Count);
            for (int i = 0; i < vec.Count; i++)
            {
                ret.Add(GetSignedError(vec[i], min[i], max[i]));
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 inside [min, x], x - min (negative) below the band and x - max (positive)
        /// above it. E.g. x 0.5 with band [0.1, 0.3] gives 0.2. Subtracting it therefore moves x
        /// toward the band.
        /// </summary>
        private static float GetSignedError(float x, float min, float max)
        {
            float eL = x - max;
            float eR = x - min;

            bool isLeft = eL <= 0;
            bool isRight = eR >= 0;

            if (isLeft)
            {
                if (isRight)
                {
                    return 0;
                }
                else
                {
                    return eR;
                }
            }
            else
            {
                return eL;
            }
        }

        /// <summary>
        /// Builds M with row i = descriptors[i+1] - descriptors[0] and stores (M·Mᵀ)⁻¹·M, the
        /// normal-equation solution mapping an offset v to c minimizing |Mᵀc - v|. M·Mᵀ is
        /// invertible only if those rows are linearly independent, which needs nPoses - 1 ≤
        /// descriptor size.
        /// </summary>
        protected void UpdateStaticMatrixForProjection()
        {
            // A single pose has no coefficients to solve, so the previous matrix is left
            // unchanged.
            if (nPoses == 1)
                return; //no use

            VectorVL desc0 = descriptors[0];
            int n = desc0.size;

            MatrixVL mat = new MatrixVL(nPoses - 1, n);
            for (int i = 0; i < nPoses - 1; i++)
            {
                var desc = descriptors[i + 1] - desc0;
                for (int j = 0; j < n; j++)
                {
                    mat[i, j] = desc[j];
                }
            }

            MatrixVL matT = mat.transpose;
            this.staticMatrixForProjection = (mat * matT).inverse * mat;
        }

        /// <summary>
        /// Returns the index of the largest absolute value, the first one on ties. It returns -1
        /// only for an empty list, since scale starts below any absolute value.
        /// </summary>
        private static int GetIndexOfMax(List<float> vec)
        {
            int i = -1;
            float scale = -1.0f;
            for (int n = 0; n < vec.Count; n++)
            {
                var s = Mathf.Abs(vec[n]);
                if (scale < s)
                {
                    i = n; scale = s;
                }
            }
            return i;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// A strand made of the OrientedParticles on this GameObject's children, simulated with
    /// position-based dynamics: each step projects the collisions that the host reports, shape
    /// matching on clusters of neighbours, torsion resistance, neighbour distances and the pull of
    /// the AnimatedParticles.
    /// </summary>
    public class HairObject : BaseObject
    {
        /// <summary>
        /// The children's particles, sorted by name, which is their order along the strand.
        /// </summary>
        public List<OrientedParticle> particles;
        [SerializeField]
        protected List<AnimatedParticle> animParticles;
        /// <summary>
        /// Cluster i holds particle i and its neighbours, and is that particle's main cluster.
        /// </summary>
        protected List<Cluster> clusters;

        /// <summary>
        /// Fraction of the linear and angular velocity taken away each step.
        /// </summary>
        public float damping = 0.02f;

        /// <summary>
        /// Gathers the particles and animated particles, and prepares the animated ones.
        /// </summary>
        public virtual void InitializeEditor()
        {
            this.particles = new List<OrientedParticle>();
            this.animParticles = new List<AnimatedParticle>();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                Transform child = this.transform.GetChild(i);
                OrientedParticle op = child.GetComponent<OrientedParticle>();
                if (op != null)
                {
                    this.particles.Add(op);
                }
                AnimatedParticle ap = child.GetComponent<AnimatedParticle>();
                if (ap != null)
                {
                    this.animParticles.Add(ap);
                }
            }
            this.particles.Sort();

            foreach (AnimatedParticle ap in this.animParticles)
            {
                ap.InitializeEditor();
            }
        }

        protected override void Start()
        {
            base.Start();
            this.Initialize();
        }

        /// <summary>
        /// Takes the rest state from the particles' transforms and builds one cluster a particle.
        /// </summary>
        protected virtual void Initialize()
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.Initialize();
                op.xgs = new List<Vector3>();
            }

            this.clusters = new List<Cluster>();
            for (int i = 0, nParticles = this.particles.Count; i < nParticles; i++)
            {
                Cluster cluster = new Cluster(this);
                for (int j = Math.Max(0, i - 1); j <= Math.Min(nParticles - 1, i + 1); j++)
                {
                    cluster.particleIndices.Add(j);
                }
                this.particles[i].mainClusterIndex = i;
                this.clusters.Add(cluster);
            }
            foreach (Cluster c in this.clusters)
            {
                c.Initialize();
            }

            foreach (AnimatedParticle ap in this.animParticles)
            {
                ap.Initialize();
            }
        }

        public override void CalculateForces(float dt)
        {
            Vector3 wind = this.engine.wind.getForce();
            foreach (OrientedParticle op in this.particles)
            {
                op.f = wind;
                if (this.useGravity)
                {
                    op.f += op.m * this.engine.gravity;
                }
            }
        }

        public override void CalculateVelocities(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.CalculateVelocity(dt);
            }
        }

        public override void DampVelocities(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.v *= 1 - this.damping;
                op.w *= 1 - this.damping;
            }
        }

        public override void CalculateEstimatedPositions(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.CalculateEstimatedPosition(dt);
            }
        }

        public override void ProjectConstraints(float dt, int stiffness)
        {
            for (int i = 0; i < stiffness; i++)
            {
                this.ProjectCollisionConstraints(dt);
                this.ProjectElasticConstraints(dt);
                this.ProjectTorsionResistanceConstraints(dt);

                this.ProjectDistanceConstraints(dt);
                this.ProjectAnimationConstraints(dt);
            }
        }

        protected void ProjectCollisionConstraints(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.ProjectCollisionConstraints(dt);
            }
        }

        /// <summary>
        /// Shape matching: every cluster's rotation R, taken from its moment matrix, gives each
        /// member the goal R(x0 - c0) + c; a particle moves to the mean of its goals and turns to R
        /// of its main cluster times its rest orientation.
        /// </summary>
        protected void ProjectElasticConstraints(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.UpdateMxx0t();
                op.UpdateAe();
                op.xgs.Clear();
            }

            foreach (Cluster c in this.clusters)
            {
                c.UpdateCurrentCenterPosition();
                c.R = Matrix3x3.ExtractRotation(c.GetMomentMatrix(), ref c.Eigen);
                foreach (int index in c.particleIndices)
                {
                    OrientedParticle op = this.particles[index];
                    op.xgs.Add(c.R * (op.x0 - c.c0) + c.c);
                }
            }

            foreach (OrientedParticle op in this.particles)
            {
                Vector3 sum = Vector3.zero;
                foreach (Vector3 goal in op.xgs)
                {
                    sum += goal;
                }
                op.xp = sum / op.xgs.Count;

                QuaternionEx r = QuaternionEx.QuaternionFromRotationMatrix(this.clusters[op.mainClusterIndex].R);
                op.qp = (r * op.q0).normalize;
            }
        }

        /// <summary>
        /// Turns each neighbouring pair halfway toward its rest relative orientation q0ᵢ⁻¹·q0ᵢ₊₁.
        /// </summary>
        protected void ProjectTorsionResistanceConstraints(float dt)
        {
            for (int i = 0; i + 1 < this.particles.Count; i++)
            {
                OrientedParticle a = this.particles[i];
                OrientedParticle b = this.particles[i + 1];
                QuaternionEx rest = a.q0.inverse * b.q0;
                QuaternionEx goalA = b.qp * rest.inverse;
                QuaternionEx goalB = a.qp * rest;
                a.qp = Toward(a.qp, goalA, 0.5f);
                b.qp = Toward(b.qp, goalB, 0.5f);
            }
        }

        /// <summary>
        /// Moves each neighbouring pair, by inverse mass, back to its rest distance.
        /// </summary>
        protected void ProjectDistanceConstraints(float dt)
        {
            for (int i = 0; i + 1 < this.particles.Count; i++)
            {
                OrientedParticle a = this.particles[i];
                OrientedParticle b = this.particles[i + 1];
                Vector3 delta = b.xp - a.xp;
                float length = delta.magnitude;
                float rest = (b.x0 - a.x0).magnitude;
                float wa = 1 / a.m;
                float wb = 1 / b.m;
                Vector3 correction = (length - rest) / (length * (wa + wb)) * delta;
                a.xp += wa * correction;
                b.xp -= wb * correction;
            }
        }

        /// <summary>
        /// Moves each animated particle toward its animated position and orientation by the
        /// fraction effect.
        /// </summary>
        protected void ProjectAnimationConstraints(float dt)
        {
            foreach (AnimatedParticle ap in this.animParticles)
            {
                OrientedParticle op = ap.GetComponent<OrientedParticle>();
                op.xp += ap.effect * (ap.GetAnimatedPosition() - op.xp);
                op.qp = Toward(op.qp, ap.GetAnimatedOrientation(), ap.effect);
            }
        }

        /// <summary>
        /// Takes v and w from the estimated state, then makes it the state.
        /// </summary>
        public override void ApplyEstimatedPositions(float dt)
        {
            foreach (OrientedParticle p in this.particles)
            {
                p.v = (p.xp - p.x) / dt;
                p.x = p.xp;

                // q and -q are the same rotation; the one with w ≥ 0 turns the short way.
                QuaternionEx qd = p.qp * p.q.inverse;
                if (qd.w < 0)
                {
                    qd = -1f * qd;
                }
                float angle = qd.angle;
                p.w = angle < 0.0001f ? Vector3.zero : angle / dt * qd.axis;

                p.q = p.qp.normalize;
            }
        }

        public override void CorrectVelocities(float dt)
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.CorrectVelocity(dt);
            }
        }

        public override void FinalizeUpdate()
        {
            foreach (OrientedParticle op in this.particles)
            {
                op.FinalizeUpdate();
            }
        }

        /// <summary>
        /// Normalized blend from q toward goal by fraction, with goal taken in q's hemisphere.
        /// </summary>
        private static QuaternionEx Toward(QuaternionEx q, QuaternionEx goal, float fraction)
        {
            if (QuaternionEx.DotProduct(q, goal) < 0)
            {
                goal = -1f * goal;
            }
            return ((1 - fraction) * q + fraction * goal).normalize;
        }
    }
}

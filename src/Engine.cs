using System.Collections.Generic;
using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// Runs the simulation: its GameObject's direct children carry the BaseObjects, and every
    /// Update is one time step that calls each phase on every object before the next phase.
    /// </summary>
    public class Engine : MonoBehaviour
    {
        /// <summary>
        /// When set, view-dependent hair falls back to pose 0.
        /// </summary>
        public bool switchOff = false;
        public float dt = 0.02f;
        /// <summary>
        /// Number of constraint projection rounds in a step.
        /// </summary>
        public int stiffness = 10;
        public Vector3 gravity = new Vector3(0, -9.8f, 0);
        public WindManager wind = new WindManager();

        private List<BaseObject> objects;

        private void Start()
        {
            this.objects = new List<BaseObject>();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                BaseObject obj = this.transform.GetChild(i).GetComponent<BaseObject>();
                if (obj != null)
                {
                    this.objects.Add(obj);
                }
            }
        }

        private void Update()
        {
            this.objects.ForEach(obj => obj.CalculateForces(this.dt));
            this.objects.ForEach(obj => obj.CalculateVelocities(this.dt));
            this.objects.ForEach(obj => obj.DampVelocities(this.dt));
            this.objects.ForEach(obj => obj.CalculateEstimatedPositions(this.dt));
            this.objects.ForEach(obj => obj.ProjectConstraints(this.dt, this.stiffness));
            this.objects.ForEach(obj => obj.ApplyEstimatedPositions(this.dt));
            this.objects.ForEach(obj => obj.CorrectVelocities(this.dt));
            this.objects.ForEach(obj => obj.FinalizeUpdate());
        }
    }
}

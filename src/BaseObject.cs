using UnityEngine;

namespace HairPhysics
{
    /// <summary>
    /// Each step of the physics update is split into these phases, which the Engine calls
    /// in order for every object.
    /// </summary>
    public abstract class BaseObject : MonoBehaviour
    {
        protected Engine engine;

        public bool useGravity = true;

        public abstract void CalculateForces(float dt);
        public abstract void CalculateVelocities(float dt);
        public abstract void DampVelocities(float dt);
        public abstract void CalculateEstimatedPositions(float dt);
        public abstract void ProjectConstraints(float dt, int stiffness);
        public abstract void ApplyEstimatedPositions(float dt);
        public abstract void CorrectVelocities(float dt);
        public abstract void FinalizeUpdate();

        protected virtual void Start()
        {
            // Expects this object to be a child of the GameObject holding the Engine; a missing
            // engine is only logged, and engine stays null.
            this.engine = this.transform.parent.gameObject.GetComponent<Engine>();
            if (this.engine == null)
            {
                Debug.Log("Engine not found.");
            }
        }

        protected virtual void Update()
        {
        }
    }
}

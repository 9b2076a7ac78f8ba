// Stand-in for Unity's engine (not Unity): position and rotation in a parent chain, without scale.
// World values are composed from the local ones; setting a world value sets the local one so that
// the world value reads back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>
        /// Setting the parent keeps the world position and rotation, as Unity does by default.
        /// </summary>
        public Transform parent
        {
            get
            {
                return this.parentTransform;
            }
            set
            {
                Vector3 worldPosition = this.position;
                Quaternion worldRotation = this.rotation;
                this.parentTransform?.children.Remove(this);
                this.parentTransform = value;
                value?.children.Add(this);
                this.position = worldPosition;
                this.rotation = worldRotation;
            }
        }

        public int childCount
        {
            get { return this.children.Count; }
        }

        public Transform GetChild(int index)
        {
            return this.children[index];
        }

        public Vector3 position
        {
            get
            {
                if (this.parentTransform == null)
                {
                    return this.localPosition;
                }
                return this.parentTransform.position + this.parentTransform.rotation * this.localPosition;
            }
            set
            {
                if (this.parentTransform == null)
                {
                    this.localPosition = value;
                    return;
                }
                Quaternion inverse = Quaternion.Inverse(this.parentTransform.rotation);
                this.localPosition = inverse * (value - this.parentTransform.position);
            }
        }

        public Quaternion rotation
        {
            get
            {
                if (this.parentTransform == null)
                {
                    return this.localRotation;
                }
                return this.parentTransform.rotation * this.localRotation;
            }
            set
            {
                if (this.parentTransform == null)
                {
                    this.localRotation = value;
                    return;
                }
                this.localRotation = Quaternion.Inverse(this.parentTransform.rotation) * value;
            }
        }
    }
}

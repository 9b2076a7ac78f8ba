// Stand-in for Unity's engine (not Unity): a part of a GameObject.
namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        /// <summary>
        /// Read-only here; Unity's setter renames the GameObject.
        /// </summary>
        public string name
        {
            get { return this.gameObject.name; }
        }

        public Collider collider
        {
            get { return this.GetComponent<Collider>(); }
        }

        public T GetComponent<T>() where T : class
        {
            return this.gameObject.GetComponent<T>();
        }
    }
}

// Stand-in for Unity's engine (not Unity): a scene object that holds components. Live objects sit
// in a registry that FindWithTag and Physics.Simulate search.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        private static readonly List<GameObject> live = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();

        public string name;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            this.transform = this.AddComponent<Transform>();
            live.Add(this);
        }

        public Transform transform { get; private set; }

        public Camera camera
        {
            get { return this.GetComponent<Camera>(); }
        }

        internal static List<GameObject> Live
        {
            get { return live; }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            this.components.Add(component);
            return component;
        }

        /// <summary>
        /// The first component of type T or of a type derived from it, or null.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            foreach (Component component in this.components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return live.Find(go => go.tag == tag);
        }

        /// <summary>
        /// Calls the named method, public or not, declared on the component's class or a base, on
        /// every component that has it, with the given arguments.
        /// </summary>
        public void SendMessage(string methodName, params object[] args)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (Component component in this.components.ToArray())
            {
                for (Type type = component.GetType(); type != null; type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, flags | BindingFlags.DeclaredOnly);
                    if (method != null && method.GetParameters().Length == args.Length)
                    {
                        method.Invoke(component, args);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unloads the scene: every live GameObject leaves the registry, and the physics forgets
        /// its contacts.
        /// </summary>
        public static void DestroyAll()
        {
            live.Clear();
            Physics.Reset();
        }
    }
}

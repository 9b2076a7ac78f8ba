using System;
using System.Collections.Generic;
using HairPhysics;
using UnityEngine;

namespace HairPhysicsExample
{
    /// <summary>
    /// The scene, built in code as Unity would load it: a camera, a head with a sphere collider,
    /// an Engine whose child carries the hair component, a row of particles under the hair (the
    /// first ones attached to the head), and Follow_UI. It also plays the host's part: the editor
    /// buttons, Start and each frame.
    /// </summary>
    public class Scene
    {
        public static readonly string[] HairClasses =
        {
            "HairObject", "FKHairObject", "ExampleBasedHairObject", "SmoothlyTransitableHairObject", "ViewDependentHairObject"
        };
        public static readonly Vector3 FrontCamera = new Vector3(0, 0.5f, 3);
        /// <summary>
        /// Where the camera stands when ViewDependentHairObject records the bent pose.
        /// </summary>
        public static readonly Vector3 BackCamera = new Vector3(0.5f, 1, -3);
        public const float Spacing = 0.1f;

        private readonly List<GameObject> objects = new List<GameObject>();

        public readonly Transform cameraTransform;
        public readonly Transform head;
        public readonly Engine engine;
        public readonly HairObject hair;
        public readonly List<OrientedParticle> particles = new List<OrientedParticle>();

        /// <summary>
        /// Unloads the previous scene and builds a new one: the strand lies along +x on top of
        /// the head, and its first nAnimated particles follow the head.
        /// </summary>
        public Scene(string hairClass, int nParticles = 10, int nAnimated = 2)
        {
            GameObject.DestroyAll();
            Time.time = 0;

            GameObject cameraObject = this.Create("Main Camera", null);
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            this.cameraTransform = cameraObject.transform;
            this.cameraTransform.position = FrontCamera;

            GameObject headObject = this.Create("Head", null);
            headObject.AddComponent<SphereCollider>().radius = 0.5f;
            this.head = headObject.transform;

            GameObject engineObject = this.Create("Engine", null);
            this.engine = engineObject.AddComponent<Engine>();

            GameObject hairObject = this.Create("Hair", engineObject.transform);
            switch (hairClass)
            {
                case "HairObject": this.hair = hairObject.AddComponent<HairObject>(); break;
                case "FKHairObject": this.hair = hairObject.AddComponent<FKHairObject>(); break;
                case "ExampleBasedHairObject": this.hair = hairObject.AddComponent<ExampleBasedHairObject>(); break;
                case "SmoothlyTransitableHairObject": this.hair = hairObject.AddComponent<SmoothlyTransitableHairObject>(); break;
                case "ViewDependentHairObject":
                    ViewDependentHairObject view = hairObject.AddComponent<ViewDependentHairObject>();
                    view.rootTransform = this.head;
                    this.hair = view;
                    break;
                default: throw new ArgumentException("Unknown hair class: " + hairClass);
            }

            for (int i = 0; i < nParticles; i++)
            {
                GameObject particle = this.Create("Particle" + i.ToString("D2"), hairObject.transform);
                particle.transform.localPosition = new Vector3(i * Spacing, 0.55f, 0);
                this.particles.Add(particle.AddComponent<OrientedParticle>());
                particle.AddComponent<SphereCollider>().radius = 0.03f;
                if (i < nAnimated)
                {
                    particle.AddComponent<AnimatedParticle>().attached = this.head;
                }
            }

            this.Create("UI", null).AddComponent<Follow_UI>();
        }

        private GameObject Create(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            this.objects.Add(go);
            return go;
        }

        /// <summary>
        /// Turns segment i (particle i to i + 1) up by i·degreesPerSegment about z, and each
        /// particle with its outgoing segment; the first segment keeps its place.
        /// </summary>
        public void Bend(float degreesPerSegment)
        {
            for (int i = 0; i < this.particles.Count; i++)
            {
                Transform t = this.particles[i].transform;
                t.localRotation = Quaternion.AngleAxis(Math.Min(i, this.particles.Count - 2) * degreesPerSegment, new Vector3(0, 0, 1));
                if (i > 0)
                {
                    Transform previous = this.particles[i - 1].transform;
                    t.localPosition = previous.localPosition + previous.localRotation * new Vector3(Spacing, 0, 0);
                }
            }
        }

        /// <summary>
        /// The editor's buttons: InitializeEditor; for the example-based classes, the strand bent
        /// up is recorded as pose 1 (from BackCamera for ViewDependentHairObject), and then the
        /// strand is put back into pose 0.
        /// </summary>
        public void RecordPoses()
        {
            this.hair.InitializeEditor();
            if (this.hair is ExampleBasedHairObject example)
            {
                this.Bend(10f);
                if (example is ViewDependentHairObject view)
                {
                    view.AddPoseWithCameraPositionEditor(BackCamera);
                }
                else
                {
                    example.AddPoseEditor();
                }
                example.SetRegisteredPoseEditor(0);
            }
        }

        public void Send(string message)
        {
            foreach (GameObject go in this.objects)
            {
                go.SendMessage(message);
            }
        }

        /// <summary>
        /// One frame of the host: the clock, the physics step, then Update to every object.
        /// </summary>
        public void Frame()
        {
            Time.time += this.engine.dt;
            Physics.Simulate();
            this.Send("Update");
        }

        /// <summary>
        /// The smallest distance from the head's centre to a particle.
        /// </summary>
        public float HeadClearance()
        {
            float clearance = float.MaxValue;
            foreach (OrientedParticle op in this.particles)
            {
                clearance = Math.Min(clearance, (op.x - this.head.position).magnitude);
            }
            return clearance;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HairPhysics;
using HairPhysicsExample;
using UnityEngine;
using Xunit;

// Scenes live in the stand-in's static registry, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HairPhysics.Tests
{
    /// <summary>
    /// One test for each job that the library offers, each on the example's scene.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The order is fixed: poses are recorded before Start, and frames run only after it. With
        /// frames set to 0 the scene is started but never stepped.
        /// </summary>
        internal static Scene Play(string hairClass, int frames)
        {
            Scene scene = new Scene(hairClass);
            scene.RecordPoses();
            scene.Send("Start");
            Run(scene, frames);
            return scene;
        }

        private static void Run(Scene scene, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                scene.Frame();
            }
        }

        /// <summary>
        /// Finds non-public instance fields declared on type; private fields of a base class are
        /// not found, so type must be the declaring class. A wrong name makes GetField return null
        /// and throws on GetValue.
        /// </summary>
        private static T Field<T>(Type type, object obj, string name)
        {
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        /// <summary>
        /// Height (y) of the simulated position x of the last particle in the list.
        /// </summary>
        private static float Tip(Scene scene)
        {
            return scene.particles[scene.particles.Count - 1].x.y;
        }

        [Fact]
        public void Simulate_StrandDroopsComesToRestAndKeepsItsLengths()
        {
            Scene scene = Play("HairObject", 300);

            // It droops onto the head, but keeps enough of its shape not to wrap it as a rope would (-0.07).
            Assert.InRange(Tip(scene), -0.05f, 0.2f);
            // Neighbours must stay 0.1 apart within 5%. The loop stops one short, so the last
            // particle's velocity is not checked.
            for (int i = 0; i + 1 < scene.particles.Count; i++)
            {
                Assert.InRange((scene.particles[i + 1].x - scene.particles[i].x).magnitude, 0.095f, 0.105f);
                Assert.True(scene.particles[i].v.magnitude < 0.01f);
            }
            OrientedParticle tip = scene.particles[scene.particles.Count - 1];
            // The last particle's transform must show its simulated position x to 5 decimals.
            Assert.Equal(0, (tip.transform.position - tip.x).magnitude, 5);
        }

        [Fact]
        public void FollowAttachment_RootsMoveAndTurnWithTheHead()
        {
            Scene scene = Play("HairObject", 50);
            // World offset of particle 1 from the head, taken before the head moves.
            Vector3 offset = scene.particles[1].x - scene.head.position;

            Quaternion turn = Quaternion.AngleAxis(90, new Vector3(0, 1, 0));
            scene.head.position = new Vector3(0.3f, 0.2f, 0);
            scene.head.rotation = turn;
            Run(scene, 50);

            Vector3 expected = scene.head.position + turn * offset;
            Assert.True((scene.particles[1].x - expected).magnitude < 0.01f);
            // The root orientation q, compared through DotProduct with the turn converted to
            // QuaternionEx, must give more than 0.99.
            Assert.True(QuaternionEx.DotProduct(scene.particles[0].q, QuaternionEx.Convert(turn)) > 0.99f);
        }

        [Fact]
        public void Collide_PushesOutReflectsAndLetsGoOnExit()
        {
            Scene scene = Play("HairObject", 1);
            OrientedParticle op = scene.particles[5];
            // (0.6, 0.8, 0) has length 1, so 0.52 * normal lies 0.52 from the origin.
            // Physics.Simulate reports a contact for any sphere collider within touching distance
            // plus 0.01.
            Vector3 normal = new Vector3(0.6f, 0.8f, 0);
            op.transform.position = 0.52f * normal;
            Physics.Simulate();

            op.xp = 0.52f * normal;
            op.ProjectCollisionConstraints(0.02f);
            // The predicted position xp is pushed out from 0.52 to 0.53 along the normal.
            Assert.Equal(0.53f, op.xp.magnitude, 4);
            op.v = -normal;
            op.CorrectVelocity(0.02f);
            // A velocity of -normal, straight into the surface, must come back as exactly +1 along
            // the normal.
            Assert.Equal(1f, Vector3.Dot(op.v, normal), 4);

            op.transform.position = 2 * normal;
            Physics.Simulate();
            op.xp = 0.52f * normal;
            op.ProjectCollisionConstraints(0.02f);
            Assert.Equal(0.52f, op.xp.magnitude, 4);

            // A particle without a sphere collider is pushed out by its fallback radius, 0.03.
            GameObject boxed = new GameObject("Boxed");
            // Physics.Simulate looks only at SphereCollider, so this contact is passed straight to
            // OnCollisionEnter, after Initialize.
            OrientedParticle other = boxed.AddComponent<OrientedParticle>();
            Collider box = boxed.AddComponent<NonSphereCollider>();
            other.Initialize();
            ContactPoint contact = new ContactPoint { normal = normal, thisCollider = box, otherCollider = scene.head.GetComponent<Collider>() };
            other.OnCollisionEnter(new Collision { contacts = new[] { contact } });
            other.xp = 0.52f * normal;
            other.ProjectCollisionConstraints(0.02f);
            Assert.Equal(0.53f, other.xp.magnitude, 4);
        }

        /// <summary>
        /// A collider that is not a sphere and whose ray casts never hit.
        /// </summary>
        private class NonSphereCollider : Collider
        {
            public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
            {
                hitInfo = new RaycastHit();
                return false;
            }
        }

        [Fact]
        public void FKRestShape_StartTakesTheBindPoseInWorldSpace()
        {
            // The hair is rotated 30° about z before InitializeEditor and bent before Start, so
            // Start reads a bent pose under a rotated transform.
            Scene scene = new Scene("FKHairObject");
            Transform hair = scene.hair.transform;
            hair.rotation = Quaternion.AngleAxis(30, new Vector3(0, 0, 1));
            scene.hair.InitializeEditor();
            scene.Bend(10);
            Vector3 bent = scene.particles[9].transform.position;
            scene.Send("Start");

            List<float> lengths = Field<List<float>>(typeof(FKHairObject), scene.hair, "lengthVector");
            List<QuaternionEx> orientations = Field<List<QuaternionEx>>(typeof(FKHairObject), scene.hair, "orientationVector");
            // Inner segments are expected to be 0.1 long and entry 9 to be 0.
            Assert.Equal(0.1f, lengths[3], 4);
            Assert.Equal(0f, lengths[9]);
            // Orientation 4 must equal the hair's world rotation, and Start must leave particle 9
            // where Bend put it.
            Assert.True(QuaternionEx.DotProduct(orientations[4], QuaternionEx.Convert(hair.rotation)) > 0.9999f);
            Assert.Equal(0, (scene.particles[9].transform.position - bent).magnitude, 4);
        }

        [Fact]
        public void RecordPosesInTheEditor_AddDeleteAndSet()
        {
            Scene scene = new Scene("ExampleBasedHairObject");
            ExampleBasedHairObject hair = (ExampleBasedHairObject)scene.hair;
            hair.InitializeEditor();
            // InitializeEditor leaves one pose, and AddPoseEditor on the bent shape makes a
            // second.
            Assert.Equal(1, hair.nPosesEditor);
            scene.Bend(10);
            hair.AddPoseEditor();
            Assert.Equal(2, hair.nPosesEditor);

            // Pose 0 restores local y 0.55, and index 2, one past the last pose, is expected to do
            // the same. Pose 1 gives the bent shape.
            hair.SetRegisteredPoseEditor(0);
            Assert.Equal(0.55f, scene.particles[9].transform.localPosition.y, 4);
            hair.SetRegisteredPoseEditor(2);
            Assert.Equal(0.55f, scene.particles[9].transform.localPosition.y, 4);
            hair.SetRegisteredPoseEditor(1);
            Assert.True(scene.particles[9].transform.localPosition.y > 0.8f);

            // Two deletes from two poses must leave one, so deletion stops at a single pose.
            hair.DeletePoseEditor();
            hair.DeletePoseEditor();
            Assert.Equal(1, hair.nPosesEditor);
        }

        [Fact]
        public void BlendPoses_WeightOneOnPoseOneGivesItsRestShape()
        {
            Scene scene = Play("ExampleBasedHairObject", 100);
            ExampleBasedHairObject hair = (ExampleBasedHairObject)scene.hair;
            // Tip height after 100 frames on the default weights; then all weight moves to pose 1
            // for 200 frames.
            float before = Tip(scene);
            hair.weights[0] = 0;
            hair.weights[1] = 1;
            Run(scene, 200);

            // Each rest offset x0 from particle 0 must match the local offset of the transforms
            // after Bend(10) to 4 decimals, and the tip must have risen by more than 0.05.
            scene.Bend(10);
            for (int i = 1; i < scene.particles.Count; i++)
            {
                Vector3 pose = scene.particles[i].transform.localPosition - scene.particles[0].transform.localPosition;
                Assert.Equal(0, (scene.particles[i].x0 - scene.particles[0].x0 - pose).magnitude, 4);
            }
            Assert.True(Tip(scene) > before + 0.05f);
        }

        [Fact]
        public void AddAndDeletePosesAtRunTime_KeepOnePoseAndTheListsInStep()
        {
            Scene scene = Play("SmoothlyTransitableHairObject", 50);
            SmoothlyTransitableHairObject hair = (SmoothlyTransitableHairObject)scene.hair;
            hair.AddPose();
            // weights grows to 3 at once, but the other lists are checked only after a frame has
            // run.
            Assert.Equal(3, hair.weights.Count);
            Run(scene, 1);
            AssertPoseLists(hair, 3);

            // Three deletes from three poses must leave one pose, with every list at length 1.
            hair.DeletePose();
            hair.DeletePose();
            hair.DeletePose();
            Run(scene, 1);
            AssertPoseLists(hair, 1);
        }

        /// <summary>
        /// weights and the three private lists must each have nPoses entries.
        /// </summary>
        private static void AssertPoseLists(SmoothlyTransitableHairObject hair, int nPoses)
        {
            Assert.Equal(nPoses, hair.weights.Count);
            foreach (string list in new[] { "minWeights", "maxWeights", "weightsForVelocity" })
            {
                Assert.Equal(nPoses, Field<List<float>>(typeof(SmoothlyTransitableHairObject), hair, list).Count);
            }
        }

        [Fact]
        public void SmoothSwitch_VelocityWeightsLagInsideTheirBands()
        {
            // tips[0] holds the tip height of the smooth run, tips[1] that of the other run.
            float[] tips = new float[2];
            foreach (bool smooth in new[] { true, false })
            {
                // Zero frames, so smooth is set after Start but before the first step.
                Scene scene = Play("SmoothlyTransitableHairObject", 0);
                SmoothlyTransitableHairObject hair = (SmoothlyTransitableHairObject)scene.hair;
                hair.smooth = smooth;
                Run(scene, 50);
                // All weight jumps from pose 0 to pose 1. After 5 frames with smooth on,
                // weightsForVelocity[0] must still be at least 0.5, and each entry must stay
                // inside its min/max band with 0.002 slack. With smooth off the list stays all
                // zeros.
                hair.weights[0] = 0;
                hair.weights[1] = 1;
                Run(scene, 5);

                List<float> forVelocity = Field<List<float>>(typeof(SmoothlyTransitableHairObject), hair, "weightsForVelocity");
                List<float> min = Field<List<float>>(typeof(SmoothlyTransitableHairObject), hair, "minWeights");
                List<float> max = Field<List<float>>(typeof(SmoothlyTransitableHairObject), hair, "maxWeights");
                if (smooth)
                {
                    Assert.InRange(forVelocity[0], 0.5f, max[0] + 0.002f);
                    Assert.InRange(forVelocity[1], min[1] - 0.002f, max[1] + 0.002f);
                }
                else
                {
                    Assert.Equal(new List<float> { 0, 0 }, forVelocity);
                }
                Run(scene, 20);
                tips[smooth ? 0 : 1] = Tip(scene);
            }
            // The two final tips must differ by more than 0.005, so smoothing changes the motion.
            Assert.True(Math.Abs(tips[0] - tips[1]) > 0.005f);
        }

        [Fact]
        public void ViewDependentPoses_CameraDirectionPicksTheWeights()
        {
            Scene scene = new Scene("ViewDependentHairObject");
            ViewDependentHairObject hair = (ViewDependentHairObject)scene.hair;
            Vector3 side = new Vector3(3, 0.5f, 0);
            // The delete leaves only pose 0. Pose 1 is then added with the camera at side, and
            // pose 2 is added for BackCamera, tying each pose to a camera position.
            hair.InitializeEditor();
            hair.DeletePoseEditor();
            Assert.Equal(1, hair.nPosesEditor);
            scene.Bend(10);
            scene.cameraTransform.position = side;
            hair.AddPoseEditor();
            scene.Bend(-5);
            hair.AddPoseWithCameraPositionEditor(Scene.BackCamera);
            hair.SetRegisteredPoseEditor(0);
            scene.Send("Start");

            // After one frame at each camera position, that position's pose must carry the largest
            // weight.
            foreach ((Vector3 camera, int pose) in new[] { (side, 1), (Scene.BackCamera, 2) })
            {
                scene.cameraTransform.position = camera;
                Run(scene, 1);
                Assert.Equal(pose, hair.weights.IndexOf(hair.weights.Max()));
            }
            // With switchOff set, all weight must return to pose 0.
            scene.engine.switchOff = true;
            Run(scene, 1);
            Assert.Equal(new List<float> { 1, 0, 0 }, hair.weights);
        }

        [Fact]
        public void Wind_PulsesWithinItsRangeAndPushesTheStrand()
        {
            Scene scene = Play("HairObject", 0);
            WindManager wind = scene.engine.wind;
            // With speed 0.1, direction +z and noise 0.1, the force magnitude must dip near 0 and
            // peak between 0.018 and 0.02 over 100 frames, and particle 9 must move more than 0.05
            // along z.
            wind.speed = 0.1f;
            wind.direction = new Vector3(0, 0, 1);
            wind.noise = 0.1f;
            List<float> strengths = new List<float>();
            for (int i = 0; i < 100; i++)
            {
                scene.Frame();
                strengths.Add(wind.getForce().magnitude);
            }
            Assert.InRange(strengths.Min(), 0, 0.002f);
            Assert.InRange(strengths.Max(), 0.018f, 0.02f + 1e-6f);
            Assert.True(scene.particles[9].x.z > 0.05f);
        }

        [Fact]
        public void FollowUI_ShowsBothLabels()
        {
            Scene scene = new Scene("HairObject");
            StringWriter gui = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(gui);
            try
            {
                scene.Send("OnGUI");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Bear revenge!!", gui.ToString());
            Assert.Contains("Basic follow script, with randomized animator.speed to unsync followers", gui.ToString());
        }
    }
}

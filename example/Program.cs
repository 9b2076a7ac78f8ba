using System;
using HairPhysics;
using UnityEngine;

namespace HairPhysicsExample
{
    /// <summary>
    /// The start: builds the scene for one hair class, presses the editor buttons, then plays.
    /// During the first third the head turns a little and back and a gust of wind blows along z;
    /// from the middle on the strand switches to the bent pose: the camera moves to where that
    /// pose was recorded, or a script sets the weights.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string hairClass = args.Length > 0 ? args[0] : "ViewDependentHairObject";
            int frames = args.Length > 1 ? int.Parse(args[1]) : 600;
            if (Array.IndexOf(Scene.HairClasses, hairClass) < 0)
            {
                Console.WriteLine("Unknown hair class '" + hairClass + "'. Choose one of: " + string.Join(", ", Scene.HairClasses));
                return 1;
            }

            Scene scene = new Scene(hairClass);
            scene.RecordPoses();
            scene.Send("Start");
            scene.engine.wind.direction = new Vector3(0, 0, 1);
            scene.engine.wind.noise = 0.2f;
            ExampleBasedHairObject example = scene.hair as ExampleBasedHairObject;

            Console.WriteLine(hairClass + ", " + frames + " frames; the head's radius is 0.5, a particle's 0.03");
            for (int frame = 1; frame <= frames; frame++)
            {
                float turn = frame / (frames / 3f);
                scene.head.rotation = turn < 1 ? Quaternion.AngleAxis(20 * Mathf.Sin(turn * (float)Math.PI), new Vector3(0, 1, 0)) : Quaternion.identity;
                scene.engine.wind.speed = turn < 1 ? 0.05f : 0;
                if (frame == frames / 2 && example != null)
                {
                    Console.WriteLine("switch to pose 1");
                    if (example is ViewDependentHairObject)
                    {
                        scene.cameraTransform.position = Scene.BackCamera;
                    }
                    else
                    {
                        example.weights[0] = 0;
                        example.weights[1] = 1;
                    }
                }

                scene.Frame();

                if (frame % Math.Max(1, frames / 20) == 0 || frame == frames)
                {
                    string weights = example == null ? "-" : string.Join(" ", example.weights.ConvertAll(w => w.ToString("F3")));
                    Console.WriteLine(string.Format("frame {0,4}  weights {1}  root {2}  tip {3}  head to nearest particle {4:F3}",
                        frame, weights, scene.particles[0].x, scene.particles[scene.particles.Count - 1].x, scene.HeadClearance()));
                }
            }
            scene.Send("OnGUI");
            return 0;
        }
    }
}

using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The tests share one engine stand-in and one Simulator singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvaLix.Tests
{
    /// <summary>
    /// Builds scenes as a game does: a ground box, a Simulator and cars whose serialized fields are
    /// filled before activation, as Unity's serializer would. Quitting at the end tears it all down.
    /// </summary>
    public abstract class Scene : IDisposable
    {
        protected const float step = 0.02f;
        protected static readonly string[] s_wheelNames = { "frontLeft", "frontRight", "rearLeft", "rearRight" };

        public void Dispose()
        {
            Application.Quit();
        }

        protected static void Serialize(object component, string field, object value)
        {
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }

        /// <summary>
        /// A box whose top face is at y = 0 around x.
        /// </summary>
        protected static GameObject AddGround(float x = 0, int layer = 0)
        {
            var ground = new GameObject("Ground") { layer = layer };
            ground.transform.position = new Vector3(x, -0.5f, 0);
            ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
            return ground;
        }

        protected static Simulator AddSimulator(bool useJobs = true, int maxCars = 16, int layerMask = ~0)
        {
            var simulatorObject = new GameObject("Simulator");
            simulatorObject.SetActive(false);
            var simulator = simulatorObject.AddComponent<Simulator>();
            simulator.useJobs = useJobs;
            simulator.maxCars = maxCars;
            simulator.rayTraceLayerMask = layerMask;
            simulatorObject.SetActive(true);
            return simulator;
        }

        /// <summary>
        /// A 1200 kg car, with the inertia of a car body, and four wheels whose tops are level with
        /// its origin, placed a metre above the ground.
        /// </summary>
        protected static Car AddCar(float x = 0, RigidbodyInterpolation interpolation = RigidbodyInterpolation.None,
            Action<GameObject> beforeActivation = null)
        {
            var carObject = new GameObject("Car");
            carObject.SetActive(false);
            carObject.transform.position = new Vector3(x, 1, 0);
            var car = carObject.AddComponent<Car>();
            var rigidbody = car.GetComponent<Rigidbody>();
            rigidbody.mass = 1200;
            // What Unity would work out from a car body's colliders.
            rigidbody.inertiaTensor = new Vector3(1800, 2000, 500);
            rigidbody.interpolation = interpolation;
            for (int i = 0; i < s_wheelNames.Length; ++i)
            {
                var wheel = new GameObject(s_wheelNames[i]).transform;
                wheel.position = carObject.transform.position + new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0, i < 2 ? 1.3f : -1.3f);
                Serialize(car, "m_" + s_wheelNames[i] + "Wheel", wheel);
            }
            beforeActivation?.Invoke(carObject);
            carObject.SetActive(true);
            return car;
        }

        protected static void Run(float seconds, float frameTime = step)
        {
            PlayerLoop.Run((int)MathF.Round(seconds / frameTime), frameTime);
        }

        protected static float Height(Car car) => car.transform.position.y;
    }
}

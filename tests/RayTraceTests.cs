/*
 * Checks how the Simulator's ray tracing feeds wheel contacts. One test uses the default tracer
 * against box grounds with and without a Material and on a layer that the mask leaves out. The
 * other swaps in PlaneTracer, which reports a hit on y = 0, and counts through static fields the
 * cars and rays it is given over 150 steps. It also checks that GetOrAddRayTracer gives each
 * tracer type one stable index.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class RayTraceTests : Scene
    {
        [Fact]
        public void DefaultTracerFindsGroundMaterialAndLayer()
        {
            // The mask leaves out layer 3, so the ground placed at x = 200 on that layer is
            // invisible to the wheels.
            AddSimulator(layerMask: ~(1 << 3));
            // Only this ground has a Material, so only the car above it can read user data.
            var material = AddGround().AddComponent<Material>();
            material.userData = 7;
            AddGround(100);
            AddGround(200, layer: 3);
            var overMaterial = AddCar().GetWheel(WheelIndex.FrontLeft);
            var overBox = AddCar(100).GetWheel(WheelIndex.FrontLeft);
            var overHiddenLayer = AddCar(200);
            // One second at 0.02 s per step is 50 steps, enough for the wheels to reach the
            // ground.
            Run(1);

            Assert.True(overMaterial.GetUserData(out var userData));
            Assert.Equal(7, userData);
            Assert.Equal(material.GetNative(), overMaterial.patchMaterial);
            Assert.Equal(SurfaceType.Asphalt, overMaterial.surfaceType);

            Assert.True(overBox.HasPatch());
            // The bare box still gives a contact patch, but with no Material there is no user data
            // to report.
            Assert.False(overBox.GetUserData(out _));

            Assert.False(overHiddenLayer.GetWheel(WheelIndex.FrontLeft).HasPatch());
            // With no visible ground, the car falls from y = 1 to below -1.
            Assert.True(Height(overHiddenLayer) < -1);
        }

        /// <summary>
        /// Reports a hit on the plane y = 0 for every ray.
        /// </summary>
        private sealed class PlaneTracer : IRayTracer
        {
            /// <summary>
            /// The simulator is given only the type, so the test cannot reach the tracer instance.
            /// These static counters are how it reads what the tracer received.
            /// </summary>
            internal static int s_cars;
            internal static int s_rays;

            public JobHandle PrepareRayTrace(NativeArray<int> carUserData, NativeArray<int> carRaysStart,
                NativeArray<int> carRaysCount, int length, int maxRays, JobHandle depends)
            {
                s_cars += length;
                return depends;
            }

            public RaycastResult RayTrace(Vector3 origin, Vector3 direction, float maxDistance, LayerMask layerMask)
            {
                // This is the distance along the ray to the plane y = 0. For example, origin.y = 1
                // with direction (0, -1, 0) gives 1, which is a hit if maxDistance is at least 1.
                var distance = origin.y / -direction.y;
                return distance > maxDistance
                    ? new RaycastResult { noHit = 1 }
                    : new RaycastResult { target = origin + direction * distance, normal = Vector3.up };
            }

            public JobHandle BatchedRayTrace(NativeArray<Vector3> origins, NativeArray<Vector3> directions,
                NativeArray<float> maxDistances, NativeArray<RaycastResult> results, int length, LayerMask layerMask, JobHandle depends)
            {
                s_rays += length;
                for (int i = 0; i < length; ++i)
                {
                    results[i] = RayTrace(origins[i], directions[i], maxDistances[i], layerMask);
                }
                // All the work finishes inside the loop above, so the incoming handle is returned
                // unchanged.
                return depends;
            }
        }

        [Fact]
        public void CallersTracerTakesEveryWheelRay()
        {
            AddSimulator();
            Simulator.SetDefaultRayTracer<PlaneTracer>();
            var car = AddCar();
            AddCar(4);
            // The disabled car takes no part in ray tracing, so the counts below include only two
            // cars.
            AddCar(8).enabled = false;
            // The counters are cleared after setup so that only the frames run below are counted.
            PlaneTracer.s_cars = 0;
            PlaneTracer.s_rays = 0;

            Run(3);
            // Run(3) at 0.02 s is 150 steps. Each step prepares both enabled cars once, giving 2 ×
            // 150 = 300.
            Assert.Equal(2 * 150, PlaneTracer.s_cars);
            // Each car casts one ray per wheel per step: 2 cars × 4 wheels × 150 steps = 1200.
            Assert.Equal(2 * 4 * 150, PlaneTracer.s_rays);
            Assert.Equal(1, car.load, 2);
            // The car stays well above the plane, so it is resting on the hits PlaneTracer
            // reported.
            Assert.True(Height(car) > 0.5f);

            var index = Simulator.GetOrAddRayTracer<PlaneTracer>();
            // Asking again for the same type gives back the same index, while a different tracer
            // type gets a different one.
            Assert.Equal(index, Simulator.GetOrAddRayTracer<PlaneTracer>());
            Assert.NotEqual(index, Simulator.GetOrAddRayTracer<Internal.DefaultRayTracer>());
        }
    }
}

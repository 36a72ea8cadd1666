/*
 * Checks RaceCalculator's lap-time and speed-map results on roads built from a vertex function.
 * LapTime fills zeroed native arrays with positions, tangents and running distances. It passes
 * them to SetRoadSpline and SetRoadMaterials, calls GetLapTime, copies maxspd into a managed array
 * and disposes every array. The test compares the results with closed-form answers for a ring,
 * where grip limits cornering speed, and for a straight, where grip limits acceleration from rest.
 */
using System;
using Unity.Collections;
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class RaceCalculatorTests : Scene
    {
        private static NativeArray<T> Array<T>(int length) where T : unmanaged
        {
            // The arrays are Persistent, so each caller has to dispose them. ClearMemory means
            // that arrays which are never written, such as right, reach the calculator as zeros.
            return new NativeArray<T>(length, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        }

        private static NativeArray<NativeMaterial> Materials(int numVerts, float friction)
        {
            var material = new GameObject("Road").AddComponent<Material>();
            // One material is built, and its native value is copied into every vertex, so the
            // whole road shares one friction value.
            material.SetParameters(SurfaceType.Asphalt, friction, 0.07f, -0.025f, 0.025f, 200, -0.01f, 0, -40);
            var mats = Array<NativeMaterial>(numVerts);
            for (int i = 0; i < numVerts; ++i)
            {
                mats[i] = material.GetNative();
            }
            return mats;
        }

        /// <summary>
        /// The lap time and speed map on a road of numVerts vertices placed by vertex(i), with
        /// tangents from tangent(i).
        /// </summary>
        private static float LapTime(int numVerts, bool closed, float friction, float v0, int finishIndex,
            Func<int, Vector3> vertex, Func<int, Vector3> tangent, out float[] speedMap)
        {
            NativeArray<float> dist = Array<float>(numVerts), maxspd = Array<float>(numVerts);
            NativeArray<Vector3> tan = Array<Vector3>(numVerts), right = Array<Vector3>(numVerts), rVec = Array<Vector3>(numVerts);
            var mats = Materials(numVerts, friction);
            for (int i = 0; i < numVerts; ++i)
            {
                rVec[i] = vertex(i);
                tan[i] = tangent(i);
                // Distance is the running sum of straight chord lengths between vertices. For the
                // straight below, with 10 m spacing, it gives 0, 10, 20, 30, 40.
                dist[i] = i == 0 ? 0 : dist[i - 1] + (rVec[i] - rVec[i - 1]).magnitude;
            }
            // maxspd goes in zeroed and is read back after GetLapTime as the speed limit at each
            // vertex.
            RaceCalculator.SetRoadSpline(numVerts, closed, dist, tan, right, rVec, maxspd);
            RaceCalculator.SetRoadMaterials(numVerts, mats);
            var time = RaceCalculator.GetLapTime(v0, 0, finishIndex, true);
            speedMap = new float[numVerts];
            for (int i = 0; i < numVerts; ++i)
            {
                speedMap[i] = maxspd[i];
            }
            // Every Persistent array, including the material array, is disposed here.
            dist.Dispose();
            maxspd.Dispose();
            tan.Dispose();
            right.Dispose();
            rVec.Dispose();
            mats.Dispose();
            return time;
        }

        [Fact]
        public void LapTimeFollowsCurvatureAndGrip()
        {
            // A ring of radius 50: curvature 1/50, so the speed limit is sqrt(mu g 50).
            const int count = 8;
            const float radius = 50;
            Func<int, Vector3> ring = i => new Vector3(MathF.Cos(i * 2 * MathF.PI / count), 0, MathF.Sin(i * 2 * MathF.PI / count)) * radius;
            Func<int, Vector3> ringTangent = i => new Vector3(-MathF.Sin(i * 2 * MathF.PI / count), 0, MathF.Cos(i * 2 * MathF.PI / count));
            // The perimeter is the sum of the chords: 8 × 2 × 50 × sin(22.5°) ≈ 8 × 38.27 ≈ 306.2
            // m, slightly less than the true circle's 314.2 m.
            var perimeter = count * (ring(1) - ring(0)).magnitude;

            var lap = LapTime(count, true, 1, 100, 0, ring, ringTangent, out var speedMap);
            // With μ = 1 the limit is sqrt(9.81 × 50) ≈ 22.15 m/s, and it is the same at every
            // vertex of the ring.
            Assert.Equal(MathF.Sqrt(9.81f * radius), speedMap[3], 2);
            // The lap is driven at the limit speed all the way round, so 306.2 / 22.15 ≈ 13.8 s,
            // even though the start speed is 100.
            Assert.Equal(perimeter / speedMap[0], lap, 3);

            var slipperyLap = LapTime(count, true, 0.5f, 100, 0, ring, ringTangent, out var slipperyMap);
            // Halving the grip lowers the limit by a factor of √2, to sqrt(0.5 × 9.81 × 50) ≈
            // 15.66 m/s, which makes the lap longer.
            Assert.Equal(MathF.Sqrt(0.5f * 9.81f * radius), slipperyMap[3], 2);
            Assert.True(slipperyLap > lap);

            // From rest on a 40 m straight at the grip limit: t = sqrt(2 s / (mu g)).
            var straight = LapTime(5, false, 1, 0, 4, i => new Vector3(0, 0, 10 * i), i => new Vector3(0, 0, 1), out var straightMap);
            // The straight has no curvature, so the speed limit at its end is the value of 100
            // reported by the calculator.
            Assert.Equal(100, straightMap[4]);
            // Accelerating at μg over 40 m from rest takes sqrt(80 / 9.81) ≈ 2.86 s.
            Assert.Equal(MathF.Sqrt(2 * 40 / 9.81f), straight, 3);
        }
    }
}

/*
 * Static front end that forwards every call to native race-calculator functions, with no instance
 * of its own, so the setup is shared by every caller. Callers set the car, the road spline
 * (per-vertex distance, tangent, right and r_vec data plus a max-speed buffer) and the per-vertex
 * road materials. They then update the speed map or request a lap time.
 */
using System;
using Unity.Collections;
using UnityEngine;
using NativeArrayUnsafeUtility = Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility;

namespace PelvaLix
{
    public static class RaceCalculator
    {
        public static void SetCar(Car car)
        {
            Internal.Native.CX_RaceCalculator_SetCar(car.GetNative());
        }

        /// <summary>
        /// maxspd is the only array passed with a writable pointer, while the others are read-only.
        /// numVerts is forwarded as given and is not checked against the array lengths here.
        /// </summary>
        public static void SetRoadSpline(int numVerts, bool closed, NativeArray<float> dist, NativeArray<Vector3> tan, NativeArray<Vector3> right, NativeArray<Vector3> r_vec, NativeArray<float> maxspd)
        {
            unsafe
            {
                Internal.Native.CX_RaceCalculator_SetRoadSpline(numVerts, closed ? 1 : 0,
                    (float*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(dist),
                    (Vector3*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(tan),
                    (Vector3*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(right),
                    (Vector3*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(r_vec),
                    (float*)NativeArrayUnsafeUtility.GetUnsafePtr(maxspd)
                );
            }
        }

        /// <summary>
        /// Overload for callers that already hold raw spline pointers. Each pointer must address at
        /// least numVerts elements of the type it is cast to.
        /// </summary>
        public static void SetRoadSpline(int numVerts, bool closed, IntPtr dist, IntPtr tan, IntPtr right, IntPtr r_vec, NativeArray<float> maxspd)
        {
            unsafe
            {
                Internal.Native.CX_RaceCalculator_SetRoadSpline(numVerts, closed ? 1 : 0,
                    (float*)dist.ToPointer(),
                    (Vector3*)tan.ToPointer(),
                    (Vector3*)right.ToPointer(),
                    (Vector3*)r_vec.ToPointer(),
                    (float*)NativeArrayUnsafeUtility.GetUnsafePtr(maxspd)
                );
            }
        }

        /// <summary>
        /// The materials are passed as an untyped read-only pointer, with numVerts as the count.
        /// </summary>
        public static void SetRoadMaterials(int numVerts, NativeArray<NativeMaterial> mats)
        {
            unsafe
            {
                Internal.Native.CX_RaceCalculator_SetRoadMaterials(numVerts, NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(mats));
            }
        }

        public static void UpdateSpeedMap()
        {
            Internal.Native.CX_RaceCalculator_UpdateSpeedMap();
        }

        /// <summary>
        /// v0 and the start and finish vertex indices go straight to the native function. The bool
        /// is passed as 1 or 0.
        /// </summary>
        public static float GetLapTime(float v0, int startIndex, int finishIndex, bool updateSpeedMap)
        {
            return Internal.Native.CX_RaceCalculator_UpdateLapTime(v0, startIndex, finishIndex, updateSpeedMap ? 1 : 0);
        }
    }
}

using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace PelvaLix
{
    /// <summary>
    /// Traces the wheel rays of every car in one batch. A game may hand in its own through
    /// Simulator.SetDefaultRayTracer.
    /// </summary>
    public interface IRayTracer
    {
        JobHandle PrepareRayTrace(NativeArray<int> carUserData, NativeArray<int> carRaysStart,
            NativeArray<int> carRaysCount, int length, int maxRays, JobHandle depends);

        RaycastResult RayTrace(Vector3 origin, Vector3 direction, float maxDistance, LayerMask layerMask);

        JobHandle BatchedRayTrace(NativeArray<Vector3> origins, NativeArray<Vector3> directions,
            NativeArray<float> maxDistances, NativeArray<RaycastResult> results, int length, LayerMask layerMask, JobHandle depends);
    }

    /// <summary>
    /// One ray's hit as the native core reads it; noHit is 1 for a miss.
    /// </summary>
    public struct RaycastResult
    {
        public Vector3 target;
        public Vector3 normal;
        public NativeMaterial material;
        public int userdata;
        public int noHit;
    }
}

/*
 * Supplies ray casts through Unity's Physics.Raycast, one ray at a time on the calling thread. The
 * prepare and batched calls schedule no jobs and hand the incoming dependency straight back, so
 * results are already filled when they return.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace PelvaLix.Internal
{
    internal sealed class DefaultRayTracer : IRayTracer
    {
        public JobHandle PrepareRayTrace(NativeArray<int> carUserData, NativeArray<int> carRaysStart,
            NativeArray<int> carRaysCount, int length, int maxRays, JobHandle depends)
        {
            return depends;
        }

        public RaycastResult RayTrace(Vector3 origin, Vector3 direction, float maxDistance, LayerMask layerMask)
        {
            // noHit starts at 1, so a miss returns with only that flag set and every other field
            // left at its default.
            var result = new RaycastResult {noHit = 1};
            if (Physics.Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask))
            {
                result.noHit = 0;
                result.target = hit.point;
                result.normal = hit.normal;
                // Material and userdata are filled only when the hit collider carries a Material
                // component; otherwise they keep their defaults.
                var material = hit.collider.GetComponent<Material>();
                if (material)
                {
                    result.material = material.GetNative();
                    result.userdata = material.userData;
                }
            }

            return result;
        }

        public JobHandle BatchedRayTrace(NativeArray<Vector3> origins, NativeArray<Vector3> directions,
            NativeArray<float> maxDistances, NativeArray<RaycastResult> results, int length, LayerMask layerMask, JobHandle depends)
        {
            for (int i = 0; i < length; ++i)
            {
                results[i] = RayTrace(origins[i], directions[i], maxDistances[i], layerMask);
            }

            return depends;
        }
    }
}

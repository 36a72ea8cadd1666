using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace PelvaLix.Internal
{
    /// <summary>
    /// Gathers the wheel rays of every car added in a step into shared arrays, traces them in one
    /// batch with the default ray tracer and hands each car its share of the results.
    /// </summary>
    internal sealed class RayTraceBatcher : IDisposable
    {
        /// <summary>
        /// The first tracer, a DefaultRayTracer, is the default until SetDefaultRayTracer picks
        /// another.
        /// </summary>
        private readonly List<IRayTracer> m_rayTracers = new List<IRayTracer> { new DefaultRayTracer() };
        private int m_defaultRayTracer;

        private readonly LayerMask m_layerMask;
        private readonly int m_maxRaysPerCar;
        private int m_maxCars;

        private NativeArray<Vector3> m_origins;
        private NativeArray<Vector3> m_directions;
        private NativeArray<float> m_maxDistances;
        private NativeArray<RaycastResult> m_results;
        private NativeArray<IntPtr> m_carNatives;
        private NativeArray<int> m_carUserData;
        private NativeArray<int> m_carRaysStart;
        private NativeArray<int> m_carRaysCount;

        private int m_carCount;
        private int m_rayCount;

        internal RayTraceBatcher(LayerMask layerMask, int maxCars, int maxRaysPerCar)
        {
            m_layerMask = layerMask;
            m_maxRaysPerCar = maxRaysPerCar;
            Allocate(Mathf.Max(maxCars, 1));
        }

        internal int GetOrAddRayTracer<T>() where T : class, IRayTracer
        {
            var index = m_rayTracers.FindIndex(rayTracer => rayTracer.GetType() == typeof(T));
            if (index == -1)
            {
                // T has no new() constraint, so tracers with a non-public constructor are made too.
                m_rayTracers.Add((T)Activator.CreateInstance(typeof(T), true));
                index = m_rayTracers.Count - 1;
            }
            return index;
        }

        internal void SetDefaultRayTracer<T>() where T : class, IRayTracer
        {
            m_defaultRayTracer = GetOrAddRayTracer<T>();
        }

        /// <summary>
        /// Takes at most maxRaysPerCar rays of the car into the next free slots; the arrays grow
        /// when more cars come than they were sized for.
        /// </summary>
        internal unsafe void Add(Car car, JobHandle depends)
        {
            if (m_carCount == m_maxCars)
            {
                Allocate(m_maxCars * 2);
            }

            var rayCount = Native.CX_CarGetRayTraceInfo(car.m_carNative,
                (Vector3*)m_origins.GetUnsafePtr() + m_rayCount, (Vector3*)m_directions.GetUnsafePtr() + m_rayCount,
                (float*)m_maxDistances.GetUnsafePtr() + m_rayCount, m_maxRaysPerCar);

            m_carNatives[m_carCount] = car.m_carNative;
            m_carUserData[m_carCount] = car.m_carListIndex;
            m_carRaysStart[m_carCount] = m_rayCount;
            m_carRaysCount[m_carCount] = rayCount;
            ++m_carCount;
            m_rayCount += rayCount;
        }

        /// <summary>
        /// Traces every ray added this step, hands the results to their cars and empties the batch
        /// for the next step.
        /// </summary>
        internal unsafe JobHandle Schedule(JobHandle depends)
        {
            var rayTracer = m_rayTracers[m_defaultRayTracer];
            depends = rayTracer.PrepareRayTrace(m_carUserData, m_carRaysStart, m_carRaysCount, m_carCount, m_maxRaysPerCar, depends);
            depends = rayTracer.BatchedRayTrace(m_origins, m_directions, m_maxDistances, m_results, m_rayCount, m_layerMask, depends);
            depends.Complete();

            for (int i = 0; i < m_carCount; ++i)
            {
                Native.CX_CarSetRayTraceResults(m_carNatives[i],
                    (RaycastResult*)m_results.GetUnsafePtr() + m_carRaysStart[i], m_carRaysCount[i]);
            }

            m_carCount = 0;
            m_rayCount = 0;
            return depends;
        }

        public void Dispose()
        {
            m_origins.Dispose();
            m_directions.Dispose();
            m_maxDistances.Dispose();
            m_results.Dispose();
            m_carNatives.Dispose();
            m_carUserData.Dispose();
            m_carRaysStart.Dispose();
            m_carRaysCount.Dispose();
        }

        private void Allocate(int maxCars)
        {
            m_maxCars = maxCars;
            var maxRays = maxCars * m_maxRaysPerCar;
            Resize(ref m_origins, maxRays);
            Resize(ref m_directions, maxRays);
            Resize(ref m_maxDistances, maxRays);
            Resize(ref m_results, maxRays);
            Resize(ref m_carNatives, maxCars);
            Resize(ref m_carUserData, maxCars);
            Resize(ref m_carRaysStart, maxCars);
            Resize(ref m_carRaysCount, maxCars);
        }

        /// <summary>
        /// Keeps what the array holds; a new array comes cleared.
        /// </summary>
        private static void Resize<T>(ref NativeArray<T> array, int length) where T : unmanaged
        {
            var resized = new NativeArray<T>(length, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            if (array.IsCreated)
            {
                for (int i = 0; i < array.Length; ++i)
                {
                    resized[i] = array[i];
                }
                array.Dispose();
            }
            array = resized;
        }
    }
}

/*
 * Owns one native simulation manager and drives every registered car through it. Each physics step
 * copies active cars' rigidbody state into native, batches their ray traces as jobs, processes the
 * cars either as parallel Burst jobs over lists built by native or through one native update, and
 * applies the returned force and torque as impulses. Each frame it passes the render matrix and
 * interpolation fraction to native, poses wheel transforms from native matrices, then raises
 * OnUpdateWheelsEvent. With selfFixedUpdate or selfUpdate cleared, UpdateSimulator or
 * UpdateInterpolator must be called from outside instead. Static members reach the manager through
 * instance, which finds or creates the component.
 */
using System;
using System.Collections.Generic;
using PelvaLix.Internal;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Profiling;
using Native = PelvaLix.Internal.Native;

namespace PelvaLix
{
    [AddComponentMenu("PelvaLix/Core/Simulator")]
    [DefaultExecutionOrder(-1000)]
    public class Simulator : Singletone<Simulator>
    {
        /// <summary>
        /// Like useMT, read only in Init, where it is passed to native as the Drift4WDMode
        /// parameter; later changes need SetParamInt or SetMT.
        /// </summary>
        public bool drift4WD = true;
        
        //MT
        public bool useMT = true;
        /// <summary>
        /// Read only in Init: when true the pointer arrays for the job path are allocated, and
        /// changing it afterwards does not switch paths on an existing instance.
        /// </summary>
        public bool useJobs = true;

        //Simulation hook
        public bool selfFixedUpdate = true;
        public bool selfUpdate = true;
            
        /// <summary>
        /// Sizes the ray-trace batcher and the car pointer array; each job scheduled in
        /// ScheduleProcessCars covers at most this many cars, and the loop there repeats while
        /// native reports more.
        /// </summary>
        public int maxCars = 16;
        /// <summary>
        /// Capacity of the joint-car array passed to native alongside maxCars; at least one slot is
        /// allocated even if this is 0.
        /// </summary>
        public int maxJointCars = 1;
        public event Action OnPreSimulationEvent;
        public event Action OnPostSimulationEvent;
        
        //Update wheels
        public event Action OnUpdateWheelsEvent;
        
        //Raytrace
        public int maxRaysPerCar = 128;
        public LayerMask rayTraceLayerMask;

        /// <summary>
        /// Registered cars; each car's m_carListIndex holds its position here, kept in step by
        /// AddCar and the swap-remove in RemoveCar.
        /// </summary>
        private List<Car> m_cars;
        private IntPtr m_simulatorNative;
        private RayTraceBatcher m_rayTraceBatcher;

        /// <summary>
        /// Created only when useJobs is set; IsCreated on m_nativeCars selects the job path in
        /// FixedUpdateSimulator.
        /// </summary>
        private NativeArray<IntPtr> m_nativeCars;
        private NativeArray<IntPtr> m_nativeJointCars;

        /// <summary>
        /// Cached once in Init from Time.fixedDeltaTime, e.g. 0.02 s gives 50; a later change to
        /// the fixed step is not picked up.
        /// </summary>
        private float m_invFixedDeltaTime;
        private JobHandle m_updateWheelsDepends;

        public static void SetMT(bool enableMT)
        {
            // Leaves two cores free but never goes below one thread: 8 cores give 6 threads, while
            // 2 or 3 cores give 1.
            var threadsNum = enableMT ? Mathf.Max(SystemInfo.processorCount-2, 1) : 1;
            Native.CX_SetThreadsNum(instance.m_simulatorNative, threadsNum);
        }
        public static bool GetMT()
        {
            // Reports the thread count, so where SetMT(true) yields a single thread this returns
            // false.
            return Native.CX_GetThreadsNum(instance.m_simulatorNative) > 1;
        }

        public static int jointIterationCount
        {
            get
            {
                return Native.CX_GetJointIterationCount(instance.m_simulatorNative);
            }
            set
            {
                Native.CX_SetJointIterationCount(instance.m_simulatorNative, value);
            }
        }

        public static int version
        {
            get
            {
                return GetParamInt(ParamInt.Version);
            }
        }

        public static bool driftMode
        {
            get
            {
                return Native.CX_IsDriftMode(instance.m_simulatorNative) == 1;
            }
            set
            {
                Native.CX_SetDriftMode(instance.m_simulatorNative, value ? 1 : 0);
            }
        }

        public static void SetParamInt(ParamInt par, int val)
        {
            Native.CX_SetParamInt(instance.m_simulatorNative, (int)par, val);
        }

        public static int GetParamInt(ParamInt par)
        {
            int val = 0;
            Native.CX_GetParamInt(instance.m_simulatorNative, (int)par, ref val);
            return val;
        }

        public static void SetParamFloat(ParamFloat par, float val)
        {
            Native.CX_SetParamFloat(instance.m_simulatorNative, (int)par, val);
        }

        public static float GetParamFloat(ParamFloat par)
        {
            float val = 0f;
            Native.CX_GetParamFloat(instance.m_simulatorNative, (int)par, ref val);
            return val;
        }

        internal static void AddCar(Car car)
        {
            if (!isQuitting)
            {
                car.m_carNative = Native.CX_CreateCar(instance.m_simulatorNative);
                var carsList = instance.m_cars;
                 // The index is taken before Add, so it equals the car's slot in the list.
                 car.m_carListIndex = carsList.Count;
                carsList.Add(car);
            }
        }
            
        internal static void RemoveCar(Car car)
        {
            // A car whose index is -1 is skipped entirely, including the native destroy.
            if (!isQuitting && car.m_carListIndex != -1)
            {
                var carsList = instance.m_cars;
                var lastCarIndex = carsList.Count - 1;
                // Swap-remove: with [A,B,C], removing A moves C into slot 0, sets C's index to 0
                // and drops the last slot, giving [C,B]; removing the last car copies it onto
                // itself first.
                carsList[car.m_carListIndex] = carsList[lastCarIndex];
                carsList[car.m_carListIndex].m_carListIndex = car.m_carListIndex;
                carsList.RemoveAt(lastCarIndex);
                    
                Native.CX_DestroyCar(instance.m_simulatorNative, car.GetNative());
            }
        }
            
        //Ray tracers
        public static void SetDefaultRayTracer<T>() where T : class, IRayTracer
        {
            if (!isQuitting)
            {
                instance.m_rayTraceBatcher.SetDefaultRayTracer<T>();
            }
        }
        public static int GetOrAddRayTracer<T>() where T : class, IRayTracer
        {
            return isQuitting ? -1 : instance.m_rayTraceBatcher.GetOrAddRayTracer<T>();
        }

        protected override void Init()
        {
            m_cars = new List<Car>();
            m_simulatorNative = Native.CX_CreateManager();
            
            // The batcher is sized from maxCars and maxRaysPerCar as they are at Init.
            m_rayTraceBatcher = new RayTraceBatcher(rayTraceLayerMask, maxCars, maxRaysPerCar);

            m_invFixedDeltaTime = 1f / Time.fixedDeltaTime;
            
            var gravity = Physics.gravity;
            Native.CX_SetGravity(m_simulatorNative, ref gravity);
            
            Native.CX_SetParamInt(m_simulatorNative, (int)ParamInt.Drift4WDMode, drift4WD ? 1 : 0);

            SetMT(useMT);

            if (useJobs)
            {
                // Mathf.Max keeps at least one slot, so a capacity of 0 still allocates a valid
                // array.
                m_nativeCars = new NativeArray<IntPtr>(Mathf.Max(maxCars, 1), Allocator.Persistent, NativeArrayOptions.ClearMemory);
                m_nativeJointCars = new NativeArray<IntPtr>(Mathf.Max(maxJointCars, 1), Allocator.Persistent, NativeArrayOptions.ClearMemory);
            }
        }

        protected override void Shutdown()
        {
            m_rayTraceBatcher.Dispose();
            // The arrays exist only if useJobs was set at Init, so each is disposed only when
            // created.
            if (m_nativeCars.IsCreated)
            {
                 m_nativeCars.Dispose();
            }
            if (m_nativeJointCars.IsCreated)
            {
                m_nativeJointCars.Dispose();
            }
            
            m_cars.Clear();
            Native.CX_DestroyManager(m_simulatorNative);
            m_simulatorNative = IntPtr.Zero;
        }
        
        public static void SetSelfFixedUpdate(bool value)
        {
            if (instance != null)
            {
                instance.selfFixedUpdate  = value;
            }
        }

        public static void SetSelfUpdate(bool value)
        {
            if (instance != null)
            {
                instance.selfUpdate  = value;
            }
        }
        
        public static void UpdateSimulator()
        {
            if (instance != null)
            {
                instance.FixedUpdateSimulator();
            }
        }

        private void FixedUpdate()
        {
            if (selfFixedUpdate)
            {
                FixedUpdateSimulator();
            }
        }

        private void FixedUpdateSimulator()
        {
            // Raised before any rigidbody state is read, so listeners can still change bodies for
            // this step.
            OnPreSimulationEvent?.Invoke();

            // Auto-sync is turned off and one explicit SyncTransforms pushes pending transform
            // changes to physics before the batched ray traces; the saved setting is restored at
            // the end.
            var autoSyncTransforms = Physics.autoSyncTransforms;
            Physics.autoSyncTransforms = false;
            Physics.SyncTransforms();

            // First pass: every active car gets its current mass, centre of mass, inertia,
            // velocities and pose, and prepares its ray-trace info, before any car is added to the
            // batcher in the second pass.
            for (int i = 0, cnt = m_cars.Count; i < cnt; ++i)
            {
                var car = m_cars[i];
                if (car.m_isActive)
                {
                    Native.RigidBodyDesc rigidBodyDesc = default;
                    rigidBodyDesc.mass = car.m_cachedRigidbody.mass;
                    rigidBodyDesc.localCenterMass = car.m_cachedRigidbody.centerOfMass;
                    rigidBodyDesc.inertia = new Native.Inertia(car.m_cachedRigidbody.inertiaTensor);
                    rigidBodyDesc.velocity = car.m_cachedRigidbody.velocity;
                    rigidBodyDesc.angularVelocity = car.m_cachedRigidbody.angularVelocity;
                    rigidBodyDesc.localToWorldMatrix = car.m_cachedTransform.localToWorldMatrix;
                    
                    Native.CX_CarSetRigidBody(car.m_carNative, ref rigidBodyDesc);
                    Native.CX_CarCallBeforeGetRayTraceInfo(car.m_carNative);
                }
            }
            
            JobHandle lastBatcherJobHandle = default;
            for (int i = 0, cnt = m_cars.Count; i < cnt; ++i)
            {
                var car = m_cars[i];
                if (car.m_isActive)
                {
                    m_rayTraceBatcher.Add(car, lastBatcherJobHandle);
                }
            }
                        
            lastBatcherJobHandle = m_rayTraceBatcher.Schedule(lastBatcherJobHandle);

            // Starts the queued ray-trace jobs now rather than at a later flush.
            JobHandle.ScheduleBatchedJobs();
            
            // Inside FixedUpdate Unity's Time.deltaTime equals the fixed step; when
            // UpdateSimulator is called from Update it is the frame time instead.
            var dt = Time.deltaTime;
            if (m_nativeCars.IsCreated)
            {
                var processCarJob = new Jobs.ProcessCar
                {
                    nativeCars = m_nativeCars,
                    dt = dt,
                    rcpDt = 1f / dt
                };

                // Car processing is chained after the ray-trace jobs through this handle.
                lastBatcherJobHandle = ScheduleProcessCars(ref processCarJob, lastBatcherJobHandle);
            }
            else
            {
                // Without jobs, ray traces must finish before the single native update processes
                // all cars.
                lastBatcherJobHandle.Complete();
                Native.CX_Update(m_simulatorNative, dt);
            }
                
            // Both paths join here; totals must not be read while car jobs may still run.
            lastBatcherJobHandle.Complete();
                
            for (int i = 0, cnt = m_cars.Count; i < cnt; ++i)
            {
                var car = m_cars[i];
                if (car.m_isActive)
                {
                    // Impulse mode applies the native totals as momentum changes, without scaling
                    // by the step time.
                    Native.CX_CarGetTotals(car.m_carNative, out var totalForce, out var totalTorque);
                    car.m_cachedRigidbody.AddForce(totalForce, ForceMode.Impulse);
                    car.m_cachedRigidbody.AddTorque(totalTorque, ForceMode.Impulse);
                        
                    car.m_interpolator.Fetch();
                }
            }
            
            Physics.autoSyncTransforms = autoSyncTransforms;
            
            // Raised after every active car has received its impulses.
            OnPostSimulationEvent?.Invoke();
        }

        private void Update()
        {
            if (selfUpdate)
            {
                UpdateInterpolatorAndWheels();
            }
        }

        public static void UpdateInterpolator()
        {
            if (instance != null)
            {
                instance.UpdateInterpolatorAndWheels();
            }
        }

        private unsafe void UpdateInterpolatorAndWheels()
        {
            const int wheelCount = (int)WheelIndex.Count;

            // One stack buffer is reused for every car's wheel matrices.
            Matrix4x4* pWheelTransform = stackalloc Matrix4x4[wheelCount];
            
            // Fraction of the way from the last fixed step to the next: with time 1.03, fixedTime
            // 1.02 and the cached 50 it is 0.5; clamping to 0..1 keeps a late frame from going
            // past 1.
            float tf = Mathf.Clamp01((Time.time - Time.fixedTime) * m_invFixedDeltaTime);

            for (int i = 0, cnt = m_cars.Count; i < cnt; ++i)
            {
                var car = m_cars[i];
                if (car.m_isActive)
                {
                
                    // The current transform matrix and tf go to native before the wheel matrices
                    // are read back.
                    Matrix4x4 localToWorldMatrix = car.m_cachedTransform.localToWorldMatrix;
                    Native.CX_CarSetRenderMatrix(car.m_carNative, ref localToWorldMatrix, tf);
                    Native.CX_CarGetWheelMatrixArray(car.m_carNative, pWheelTransform, wheelCount);
                    for (int j = 0; j < wheelCount; ++j)
                    {
                        // Inactive wheels keep their transforms; column 3 of each matrix gives the
                        // position.
                        if (car.IsWheelActive(j))
                        {
                            var wheelTransform = car.GetWheelTransform((WheelIndex)j);
                            var wheelMatrix = pWheelTransform[j];
                            wheelTransform.SetPositionAndRotation(wheelMatrix.GetColumn(3), wheelMatrix.rotation);
                        }
                    }

                    car.Interpolate(tf);
                }
            }

            // Raised once after all cars, so listeners such as UpdateCalipers read native matrices
            // already updated for this frame.
            OnUpdateWheelsEvent?.Invoke();
        }
        
        /// <summary>
        /// Pulls cars from native in chunks of up to maxCars into m_nativeCars and schedules one
        /// parallel job per chunk. The returned iterator is zero when native has no more cars; a
        /// non-zero value means another chunk follows, starting from that iterator. Counts come
        /// back through the ref arguments, and a chunk is scheduled only when its count is
        /// non-zero.
        /// </summary>
        private unsafe JobHandle ScheduleProcessCars<T>(ref T job, JobHandle depends = default) where T : struct, IJobParallelFor
        {
            var objectsIterator = IntPtr.Zero;

            var listItemCount = 0;
            var jointListItemCount = 0;

            do
            {
                objectsIterator = Native.CX_GetProcessLists(m_simulatorNative, objectsIterator.ToPointer(), 
                     m_nativeCars.GetUnsafePtr(), m_nativeJointCars.GetUnsafePtr(), 
                    maxCars, maxJointCars, ref listItemCount, ref jointListItemCount);
                
                if (listItemCount != 0)
                {
                    // Batch size 1 gives each car its own work item; each chunk's job depends on
                    // the previous one.
                    depends = job.Schedule(listItemCount, 1, depends);
                    JobHandle.ScheduleBatchedJobs();
                    
                    //Iterator is not ready, we should wait if reallocation needed
                    if (objectsIterator != IntPtr.Zero)
                    {
                        depends.Complete();
                    }
                    listItemCount = 0;
                }
            } while (objectsIterator != IntPtr.Zero);

            return depends;
        }

        internal static class Jobs
        {
            [BurstCompile]
            internal struct ProcessCar : IJobParallelFor
            {
                [ReadOnly] public NativeArray<IntPtr> nativeCars;
                [ReadOnly] public float dt;
                [ReadOnly] public float rcpDt;

                public void Execute(int index)
                {
                    Native.CX_ProcessCar(nativeCars[index], dt, rcpDt);
                }
            }
        }
    }
}

/*
 * Declares the P/Invoke surface of the native physics core, grouped by the handle each call takes.
 * A manager pointer comes from CX_CreateManager. A car pointer comes from CX_CreateCar given that
 * manager, and a wheel pointer comes from CX_CarGetWheel given a car. Results larger than one
 * scalar come back through out or ref parameters, or through caller-owned buffers passed as raw
 * pointers with a count. The two sequential structs mirror what the core reads for a rigid body,
 * so their field order is part of the contract.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PelvaLix.Internal
{
    /// <summary>
    /// Entry points of the native physics core. Manager, car, wheel and material handles are
    /// opaque pointers; booleans cross as int, 1 meaning true.
    /// </summary>
    internal static unsafe class Native
    {
        /// <summary>
        /// DllImport resolves this name at the first call to any extern, adding the platform's
        /// usual prefix and extension. A missing or misnamed library therefore surfaces as
        /// DllNotFoundException at that call, not when the class is first touched.
        /// </summary>
        private const string library = "PelvaLixCore";

        /// <summary>
        /// Sequential layout puts the three floats of the tensor at offset zero, so the struct
        /// crosses exactly as a bare Vector3 would; three values can only carry a diagonal tensor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Inertia
        {
            public Vector3 tensor;

            internal Inertia(Vector3 tensor)
            {
                this.tensor = tensor;
            }
        }

        /// <summary>
        /// The rigid body state pushed to the core before each step.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RigidBodyDesc
        {
            /// <summary>
            /// The fields cross in declaration order, so reordering, inserting or resizing one
            /// shifts every offset after it and the core would read the wrong values.
            /// </summary>
            public float mass;
            public Vector3 localCenterMass;
            public Inertia inertia;
            public Vector3 velocity;
            public Vector3 angularVelocity;
            /// <summary>
            /// Matrix4x4 crosses as 16 floats in the order Unity declares its fields, which is
            /// column by column.
            /// </summary>
            public Matrix4x4 localToWorldMatrix;
        }

        //Manager
        [DllImport(library)] internal static extern IntPtr CX_CreateManager();
        /// <summary>
        /// Pairs with CX_CreateManager. Once the manager is destroyed, its pointer must not reach
        /// any other call.
        /// </summary>
        [DllImport(library)] internal static extern void CX_DestroyManager(IntPtr manager);
        /// <summary>
        /// Gravity goes by ref, so the caller must pass a variable; a property such as
        /// Physics.gravity cannot be passed by ref directly.
        /// </summary>
        [DllImport(library)] internal static extern void CX_SetGravity(IntPtr manager, ref Vector3 gravity);
        /// <summary>
        /// The thread count and joint iteration count each come as a plain setter and getter over
        /// the manager, with no out parameters.
        /// </summary>
        [DllImport(library)] internal static extern void CX_SetThreadsNum(IntPtr manager, int threadsNum);
        [DllImport(library)] internal static extern int CX_GetThreadsNum(IntPtr manager);
        [DllImport(library)] internal static extern void CX_SetJointIterationCount(IntPtr manager, int count);
        [DllImport(library)] internal static extern int CX_GetJointIterationCount(IntPtr manager);
        [DllImport(library)] internal static extern void CX_SetDriftMode(IntPtr manager, int driftMode);
        [DllImport(library)] internal static extern int CX_IsDriftMode(IntPtr manager);
        /// <summary>
        /// The int and float tables are both keyed by an int par. Their getters return through ref,
        /// so the caller's variable must be assigned before the call, and it keeps that value if
        /// the core does not write it.
        /// </summary>
        [DllImport(library)] internal static extern void CX_SetParamInt(IntPtr manager, int par, int val);
        [DllImport(library)] internal static extern void CX_GetParamInt(IntPtr manager, int par, ref int val);
        [DllImport(library)] internal static extern void CX_SetParamFloat(IntPtr manager, int par, float val);
        [DllImport(library)] internal static extern void CX_GetParamFloat(IntPtr manager, int par, ref float val);
        /// <summary>
        /// Takes an iterator pointer and two untyped buffers bounded by maxCars and maxJointCars;
        /// the two ref ints let the core report counts back. The buffers carry no element type, so
        /// the caller alone must size them to match what the core writes.
        /// </summary>
        [DllImport(library)] internal static extern IntPtr CX_GetProcessLists(IntPtr manager, void* iterator, void* cars, void* jointCars,
            int maxCars, int maxJointCars, ref int count, ref int jointCount);
        [DllImport(library)] internal static extern void CX_Update(IntPtr manager, float dt);

        //Car
        [DllImport(library)] internal static extern IntPtr CX_CreateCar(IntPtr manager);
        /// <summary>
        /// Takes the manager as well as the car, so the manager pointer has to still be valid when
        /// a car is destroyed.
        /// </summary>
        [DllImport(library)] internal static extern void CX_DestroyCar(IntPtr manager, IntPtr car);
        /// <summary>
        /// Car.GetWheel passes its WheelIndex cast to int without a range check, and wraps each
        /// returned pointer in a new Wheel.
        /// </summary>
        [DllImport(library)] internal static extern IntPtr CX_CarGetWheel(IntPtr car, int index);
        /// <summary>
        /// The address of the caller's RigidBodyDesc is passed, and the core reads it in the layout
        /// declared above.
        /// </summary>
        [DllImport(library)] internal static extern void CX_CarSetRigidBody(IntPtr car, ref RigidBodyDesc desc);
        [DllImport(library)] internal static extern void CX_CarCallBeforeGetRayTraceInfo(IntPtr car);
        /// <summary>
        /// RayTraceBatcher passes pointers already advanced by the number of rays gathered so far,
        /// with maxRays set to its per-car limit, and adds the returned count to that total. If the
        /// first car reports 4 rays, the second writes from slot 4 of each of the three arrays.
        /// </summary>
        [DllImport(library)] internal static extern int CX_CarGetRayTraceInfo(IntPtr car, Vector3* origins, Vector3* directions,
            float* maxDistances, int maxRays);
        /// <summary>
        /// RayTraceBatcher hands each car the slice of shared results that starts where that car's
        /// rays started, with the count the car reported. Results therefore line up with the
        /// origins and directions the car supplied.
        /// </summary>
        [DllImport(library)] internal static extern void CX_CarSetRayTraceResults(IntPtr car, RaycastResult* results, int count);
        [DllImport(library)] internal static extern void CX_ProcessCar(IntPtr car, float dt, float rcpDt);
        /// <summary>
        /// Both totals are out parameters, so the caller needs no initial values for them.
        /// </summary>
        [DllImport(library)] internal static extern void CX_CarGetTotals(IntPtr car, out Vector3 totalForce, out Vector3 totalTorque);
        [DllImport(library)] internal static extern void CX_CarSetRenderMatrix(IntPtr car, ref Matrix4x4 matrix, float t);
        /// <summary>
        /// The caller owns the matrix buffer and must give it room for count matrices; the caliper
        /// call below has the same rule.
        /// </summary>
        [DllImport(library)] internal static extern void CX_CarGetWheelMatrixArray(IntPtr car, Matrix4x4* matrices, int count);
        [DllImport(library)] internal static extern void CX_CarGetCaliperMatrixArray(IntPtr car, Matrix4x4* matrices, int count);
        [DllImport(library)] internal static extern float CX_CarGetRPM(IntPtr car);
        [DllImport(library)] internal static extern void CX_CarSetRPM(IntPtr car, float rpm);
        [DllImport(library)] internal static extern float CX_CarGetLoad(IntPtr car);
        [DllImport(library)] internal static extern float CX_CarGetLongAccel(IntPtr car);
        [DllImport(library)] internal static extern float CX_CarGetSideAccel(IntPtr car);
        [DllImport(library)] internal static extern float CX_CarGetVertAccel(IntPtr car);
        [DllImport(library)] internal static extern float CX_CarGetAngAccel(IntPtr car);
        [DllImport(library)] internal static extern float CX_CarGetSteerAngle(IntPtr car);
        [DllImport(library)] internal static extern void CX_CarGetVelocity(IntPtr car, out Vector3 velocity);
        [DllImport(library)] internal static extern void CX_CarGetAngularVelocity(IntPtr car, out Vector3 angularVelocity);
        [DllImport(library)] internal static extern void CX_CarGetAccelVector(IntPtr car, out Vector3 accel);

        //Wheel
        [DllImport(library)] internal static extern int CX_WheelIsEnabled(IntPtr wheel);
        /// <summary>
        /// The enable flag crosses as int; Car.Awake switches a wheel on through its Wheel handle
        /// only for slots that have a transform.
        /// </summary>
        [DllImport(library)] internal static extern void CX_WheelSetEnable(IntPtr wheel, int enable);
        [DllImport(library)] internal static extern void CX_WheelGetTopPos(IntPtr wheel, out Vector3 topPos);
        /// <summary>
        /// The top position goes by reference; Car.Awake assigns it as a point in the car's local
        /// space.
        /// </summary>
        [DllImport(library)] internal static extern void CX_WheelSetTopPos(IntPtr wheel, ref Vector3 topPos);
        /// <summary>
        /// From here the wheel calls come mostly as Get and Set pairs over one wheel pointer and
        /// share a name after the prefix; the values are float unless the signature says int.
        /// </summary>
        [DllImport(library)] internal static extern float CX_WheelGetFrictionMultiplier(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetFrictionMultiplier(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetAddRollFriction(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetAddRollFriction(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetToeIn(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetToeIn(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetCamber(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetCamber(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetCaster(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetCaster(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetKingpin(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetKingpin(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetWheelCenterTrail(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetWheelCenterTrail(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetAddSteerAngle(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetAddSteerAngle(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDeformOffset(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDeformOffset(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDeformAngle(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDeformAngle(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetRadius(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetRadius(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetMass(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetMass(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetTyrePressure(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetTyrePressure(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetMaxSpringLen(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetMaxSpringLen(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetSpringCoef(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetSpringCoef(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetMaxHelperLen(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetMaxHelperLen(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetHelperCoef(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetHelperCoef(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperGasResistance(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperGasResistance(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperGasResistanceRatio(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperGasResistanceRatio(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperBumpSlowLimit(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperBumpSlowLimit(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperBumpFastLimit(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperBumpFastLimit(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperReboundSlowLimit(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperReboundSlowLimit(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetDamperReboundFastLimit(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperReboundFastLimit(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetMidBump(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetMidBump(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetHydraulicBumpStopperSize(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetHydraulicBumpStopperSize(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetHydraulicBumpStopperDamping(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetHydraulicBumpStopperDamping(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetAbsorbCoef(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetAbsorbCoef(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetSlowBump(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetSlowBump(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetFastBump(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetFastBump(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetSlowRebound(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetSlowRebound(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetFastRebound(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetFastRebound(IntPtr wheel, float value);
        [DllImport(library)] internal static extern float CX_WheelGetRollAngle(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetRollAngle(IntPtr wheel, float value);
        /// <summary>
        /// These three mode pairs and the handedness pair below carry int values rather than
        /// floats.
        /// </summary>
        [DllImport(library)] internal static extern int CX_WheelGetDamperMidBumpMode(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperMidBumpMode(IntPtr wheel, int value);
        [DllImport(library)] internal static extern int CX_WheelGetDamperFastReboundMode(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetDamperFastReboundMode(IntPtr wheel, int value);
        [DllImport(library)] internal static extern int CX_WheelGetHydraulicBumpStopperMode(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetHydraulicBumpStopperMode(IntPtr wheel, int value);
        [DllImport(library)] internal static extern int CX_WheelGetLeftHanded(IntPtr wheel);
        [DllImport(library)] internal static extern void CX_WheelSetLeftHanded(IntPtr wheel, int value);
        /// <summary>
        /// Width and the scalar getters after it, down to the skid volume, are read-only: none has
        /// a matching setter.
        /// </summary>
        [DllImport(library)] internal static extern float CX_WheelGetWidth(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetW(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetW0(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSAVol(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSRVol(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSA(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSR(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetBestSlipAngle(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetBestSlipRatio(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetAlignMom(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSmokeIntensity(IntPtr wheel);
        [DllImport(library)] internal static extern float CX_WheelGetSkidVolume(IntPtr wheel);
        /// <summary>
        /// The force and smoke-velocity vectors come back through out parameters rather than as
        /// return values, so each needs a caller variable.
        /// </summary>
        [DllImport(library)] internal static extern void CX_WheelGetLongForce(IntPtr wheel, out Vector3 value);
        [DllImport(library)] internal static extern void CX_WheelGetLatForce(IntPtr wheel, out Vector3 value);
        [DllImport(library)] internal static extern void CX_WheelGetVertForce(IntPtr wheel, out Vector3 value);
        [DllImport(library)] internal static extern void CX_WheelGetSmokeVel(IntPtr wheel, out Vector3 value);
        [DllImport(library)] internal static extern int CX_WheelGetSurfaceType(IntPtr wheel);
        [DllImport(library)] internal static extern int CX_WheelGetUserData(IntPtr wheel, out int userData);
        [DllImport(library)] internal static extern int CX_WheelHasPatch(IntPtr wheel);
        [DllImport(library)] internal static extern int CX_WheelGetSmoke(IntPtr wheel);
        /// <summary>
        /// Four out vectors are written into the caller's storage, while the int result comes back
        /// separately; the mark-patch call below has the same shape.
        /// </summary>
        [DllImport(library)] internal static extern int CX_WheelGetPatch(IntPtr wheel, out Vector3 left, out Vector3 right,
            out Vector3 cnt, out Vector3 n);
        [DllImport(library)] internal static extern int CX_WheelGetMarkPatch(IntPtr wheel, out Vector3 left, out Vector3 right,
            out Vector3 cnt, out Vector3 n);
        /// <summary>
        /// vertDeformPlane crosses as Unity's Plane, a normal Vector3 followed by a float distance,
        /// four floats in all.
        /// </summary>
        [DllImport(library)] internal static extern int CX_WheelGetDeform(IntPtr wheel, out Vector3 patchCnt, out Vector3 latDeformVec,
            out Vector3 longDeformVec, out Plane vertDeformPlane);
        [DllImport(library)] internal static extern IntPtr CX_WheelGetPatchMaterial(IntPtr wheel);

        //Material
        [DllImport(library)] internal static extern IntPtr CX_CreateMaterial();
        /// <summary>
        /// Pairs with CX_CreateMaterial. After this call, the material pointer must not reach any
        /// other call.
        /// </summary>
        [DllImport(library)] internal static extern void CX_DestroyMaterial(IntPtr material);
        /// <summary>
        /// The surface type crosses as int, while the remaining material values are floats read and
        /// written one at a time.
        /// </summary>
        [DllImport(library)] internal static extern int CX_MaterialGetSurfaceType(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetSurfaceType(IntPtr material, int surfaceType);
        [DllImport(library)] internal static extern float CX_MaterialGetFriction(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetFriction(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetRollFriction(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetRollFriction(IntPtr material, float value);
        /// <summary>
        /// Bump and Bump2 are two parallel sets of min, max and scale, each value set and read on
        /// its own.
        /// </summary>
        [DllImport(library)] internal static extern float CX_MaterialGetBumpMin(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBumpMin(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetBumpMax(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBumpMax(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetBumpScale(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBumpScale(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetBump2Min(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBump2Min(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetBump2Max(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBump2Max(IntPtr material, float value);
        [DllImport(library)] internal static extern float CX_MaterialGetBump2Scale(IntPtr material);
        [DllImport(library)] internal static extern void CX_MaterialSetBump2Scale(IntPtr material, float value);

        //Race calculator
        [DllImport(library)] internal static extern void CX_RaceCalculator_SetCar(IntPtr car);
        /// <summary>
        /// One count covers all six arrays, so each must hold numVerts entries; closed crosses as
        /// int.
        /// </summary>
        [DllImport(library)] internal static extern void CX_RaceCalculator_SetRoadSpline(int numVerts, int closed, float* dist, Vector3* tan,
            Vector3* right, Vector3* r_vec, float* maxspd);
        /// <summary>
        /// mats is untyped, so its element layout is fixed by the native side; like the spline
        /// arrays, it must cover numVerts entries.
        /// </summary>
        [DllImport(library)] internal static extern void CX_RaceCalculator_SetRoadMaterials(int numVerts, void* mats);
        [DllImport(library)] internal static extern void CX_RaceCalculator_UpdateSpeedMap();
        /// <summary>
        /// Takes a start speed and two indices, and returns a float; updateSpeedMap crosses as int.
        /// </summary>
        [DllImport(library)] internal static extern float CX_RaceCalculator_UpdateLapTime(float v0, int startIndex, int finishIndex,
            int updateSpeedMap);

        //Graph
        [DllImport(library)] internal static extern void CX_Graph_GetLines2D(IntPtr car, int page, int contextParam, Line2D* lines,
            int maxLines, ref int numLines, ref Graph2DParams gp);
    }
}

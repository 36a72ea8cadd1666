/*
 * Exposes one wheel of a native vehicle simulation as a value type that holds only a pointer.
 * Every property and method forwards straight to a Native call with that pointer and keeps no
 * state of its own. Because only the pointer is stored, copies of a Wheel read and write the same
 * native wheel. Flags cross the native boundary as integers: setters send 1 or 0, and getters
 * treat only 1 as true. Vector results come back through out parameters and are returned by value.
 */
using System.Runtime.CompilerServices;
using PelvaLix.Internal;
using UnityEngine;

namespace PelvaLix
{
    public struct Wheel
    {
        /// <summary>
        /// This is zero for a default-constructed Wheel. Only isValid checks it; the other members
        /// pass it to the native side unchanged.
        /// </summary>
        private System.IntPtr m_native;

        internal Wheel(System.IntPtr native)
        {
            m_native = native;
        }

        /// <summary>
        /// Check this before other members when the Wheel may be default, since none of them test
        /// the pointer themselves.
        /// </summary>
        public bool isValid => m_native != System.IntPtr.Zero;

        /// <summary>
        /// Disabling goes straight to the native wheel. The struct records nothing, so any copy of
        /// it sees the change too.
        /// </summary>
        public bool enabled
        {
            get => Native.CX_WheelIsEnabled(m_native) == 1;
            set => Native.CX_WheelSetEnable(m_native, value ? 1 : 0);
        }

        /// <summary>
        /// Like the properties that follow, this getter and setter read and write the native wheel
        /// at once. Nothing is cached, so each access is a separate native call.
        /// </summary>
        public float frictionMultiplier
        {
            get => Native.CX_WheelGetFrictionMultiplier(m_native);
            set => Native.CX_WheelSetFrictionMultiplier(m_native, value);
        }

        public float additionalRollingFriction
        {
            get => Native.CX_WheelGetAddRollFriction(m_native);
            set => Native.CX_WheelSetAddRollFriction(m_native, value);
        }

        /// <summary>
        /// The angles toeIn, camber, caster and kingpin are plain native fields. Changing one here
        /// triggers no recalculation in this wrapper.
        /// </summary>
        public float toeIn
        {
            get => Native.CX_WheelGetToeIn(m_native);
            set => Native.CX_WheelSetToeIn(m_native, value);
        }

        public float camber
        {
            get => Native.CX_WheelGetCamber(m_native);
            set => Native.CX_WheelSetCamber(m_native, value);
        }

        public float caster
        {
            get => Native.CX_WheelGetCaster(m_native);
            set => Native.CX_WheelSetCaster(m_native, value);
        }

        public float kingpin
        {
            get => Native.CX_WheelGetKingpin(m_native);
            set => Native.CX_WheelSetKingpin(m_native, value);
        }

        public float wheelCenterTrail
        {
            get => Native.CX_WheelGetWheelCenterTrail(m_native);
            set => Native.CX_WheelSetWheelCenterTrail(m_native, value);
        }

        public float addSteerAngle
        {
            get => Native.CX_WheelGetAddSteerAngle(m_native);
            set => Native.CX_WheelSetAddSteerAngle(m_native, value);
        }

        public float deformOffset
        {
            get => Native.CX_WheelGetDeformOffset(m_native);
            set => Native.CX_WheelSetDeformOffset(m_native, value);
        }

        public float deformAngle
        {
            get => Native.CX_WheelGetDeformAngle(m_native);
            set => Native.CX_WheelSetDeformAngle(m_native, value);
        }

        /// <summary>
        /// The getter reads through an out parameter. The setter passes its value parameter by
        /// reference to the native call.
        /// </summary>
        public Vector3 topPos
        {
            get
            {
                Native.CX_WheelGetTopPos(m_native, out var val);
                return val;
            }
            set => Native.CX_WheelSetTopPos(m_native, ref value);
        }

        public float radius
        {
            get => Native.CX_WheelGetRadius(m_native);
            set => Native.CX_WheelSetRadius(m_native, value);
        }

        /// <summary>
        /// This is read-only here. Unlike radius, no setter forwards a width to the native wheel.
        /// </summary>
        public float width => Native.CX_WheelGetWidth(m_native);

        public float mass
        {
            get => Native.CX_WheelGetMass(m_native);
            set => Native.CX_WheelSetMass(m_native, value);
        }

        public float tyrePressure
        {
            get => Native.CX_WheelGetTyrePressure(m_native);
            set => Native.CX_WheelSetTyrePressure(m_native, value);
        }

        /// <summary>
        /// Each spring and damper value is forwarded as given, with no range check or unit
        /// conversion here. Callers must supply values in the native side's units.
        /// </summary>
        public float maxSpringLen
        {
            get => Native.CX_WheelGetMaxSpringLen(m_native);
            set => Native.CX_WheelSetMaxSpringLen(m_native, value);
        }

        public float springCoef
        {
            get => Native.CX_WheelGetSpringCoef(m_native);
            set => Native.CX_WheelSetSpringCoef(m_native, value);
        }

        public float maxHelperLength
        {
            get => Native.CX_WheelGetMaxHelperLen(m_native);
            set => Native.CX_WheelSetMaxHelperLen(m_native, value);
        }

        public float helperCoef
        {
            get => Native.CX_WheelGetHelperCoef(m_native);
            set => Native.CX_WheelSetHelperCoef(m_native, value);
        }

        public float gasResistance
        {
            get => Native.CX_WheelGetDamperGasResistance(m_native);
            set => Native.CX_WheelSetDamperGasResistance(m_native, value);
        }

        public float gasResistanceRatio
        {
            get => Native.CX_WheelGetDamperGasResistanceRatio(m_native);
            set => Native.CX_WheelSetDamperGasResistanceRatio(m_native, value);
        }

        /// <summary>
        /// The damper limits and mid-bump settings are independent native fields. Setting one does
        /// not adjust the others from this side.
        /// </summary>
        public float bumpSlowLimit
        {
            get => Native.CX_WheelGetDamperBumpSlowLimit(m_native);
            set => Native.CX_WheelSetDamperBumpSlowLimit(m_native, value);
        }

        public float bumpFastLimit
        {
            get => Native.CX_WheelGetDamperBumpFastLimit(m_native);
            set => Native.CX_WheelSetDamperBumpFastLimit(m_native, value);
        }

        public float reboundSlowLimit
        {
            get => Native.CX_WheelGetDamperReboundSlowLimit(m_native);
            set => Native.CX_WheelSetDamperReboundSlowLimit(m_native, value);
        }

        public float reboundFastLimit
        {
            get => Native.CX_WheelGetDamperReboundFastLimit(m_native);
            set => Native.CX_WheelSetDamperReboundFastLimit(m_native, value);
        }

        public float midBump
        {
            get => Native.CX_WheelGetMidBump(m_native);
            set => Native.CX_WheelSetMidBump(m_native, value);
        }

        /// <summary>
        /// Mode values pass through as raw integers with no range check on this side.
        /// </summary>
        public int midBumpMode
        {
            get => Native.CX_WheelGetDamperMidBumpMode(m_native);
            set => Native.CX_WheelSetDamperMidBumpMode(m_native, value);
        }

        public int fastReboundMode
        {
            get => Native.CX_WheelGetDamperFastReboundMode(m_native);
            set => Native.CX_WheelSetDamperFastReboundMode(m_native, value);
        }

        public int hydraulicBumpStopperMode
        {
            get => Native.CX_WheelGetHydraulicBumpStopperMode(m_native);
            set => Native.CX_WheelSetHydraulicBumpStopperMode(m_native, value);
        }

        public float hydraulicBumpStopperSize
        {
            get => Native.CX_WheelGetHydraulicBumpStopperSize(m_native);
            set => Native.CX_WheelSetHydraulicBumpStopperSize(m_native, value);
        }

        public float hydraulicBumpStopperDamping
        {
            get => Native.CX_WheelGetHydraulicBumpStopperDamping(m_native);
            set => Native.CX_WheelSetHydraulicBumpStopperDamping(m_native, value);
        }

        public float absorbCoef
        {
            get => Native.CX_WheelGetAbsorbCoef(m_native);
            set => Native.CX_WheelSetAbsorbCoef(m_native, value);
        }

        public float slowBump
        {
            get => Native.CX_WheelGetSlowBump(m_native);
            set => Native.CX_WheelSetSlowBump(m_native, value);
        }

        public float fastBump
        {
            get => Native.CX_WheelGetFastBump(m_native);
            set => Native.CX_WheelSetFastBump(m_native, value);
        }

        public float slowRebound
        {
            get => Native.CX_WheelGetSlowRebound(m_native);
            set => Native.CX_WheelSetSlowRebound(m_native, value);
        }

        public float fastRebound
        {
            get => Native.CX_WheelGetFastRebound(m_native);
            set => Native.CX_WheelSetFastRebound(m_native, value);
        }

        public float rollAngle
        {
            get => Native.CX_WheelGetRollAngle(m_native);
            set => Native.CX_WheelSetRollAngle(m_native, value);
        }

        /// <summary>
        /// The readings from here on have no setters. Each call returns the native wheel's current
        /// value.
        /// </summary>
        public float w => Native.CX_WheelGetW(m_native);

        public float w0 => Native.CX_WheelGetW0(m_native);

        /// <summary>
        /// saVol and srVol, like sa and sr, are read from native on each access with no smoothing
        /// here.
        /// </summary>
        public float saVol => Native.CX_WheelGetSAVol(m_native);

        public float srVol => Native.CX_WheelGetSRVol(m_native);

        public float sa => Native.CX_WheelGetSA(m_native);

        public float sr => Native.CX_WheelGetSR(m_native);

        public float bestSlipAngle => Native.CX_WheelGetBestSlipAngle(m_native);

        public float bestSlipRatio => Native.CX_WheelGetBestSlipRatio(m_native);

        /// <summary>
        /// The force vectors come out of the native call into a new Vector3 on every read.
        /// </summary>
        public Vector3 longForce
        {
            get
            {
                Native.CX_WheelGetLongForce(m_native, out var val);
                return val;
            }
        }

        public Vector3 latForce
        {
            get
            {
                Native.CX_WheelGetLatForce(m_native, out var val);
                return val;
            }
        }

        public Vector3 vertForce
        {
            get
            {
                Native.CX_WheelGetVertForce(m_native, out var val);
                return val;
            }
        }

        /// <summary>
        /// alignMom is a single float, unlike the three force vectors above.
        /// </summary>
        public float alignMom => Native.CX_WheelGetAlignMom(m_native);

        public Vector3 smokeVelocity
        {
            get
            {
                Native.CX_WheelGetSmokeVel(m_native, out var vel);
                return vel;
            }
        }

        public float smokeIntensity => Native.CX_WheelGetSmokeIntensity(m_native);

        /// <summary>
        /// The native integer is cast straight to SurfaceType. A value with no named member still
        /// casts without error.
        /// </summary>
        public SurfaceType surfaceType => (SurfaceType)Native.CX_WheelGetSurfaceType(m_native);

        /// <summary>
        /// Returns true only when the native side reports 1. Read userData only when this returns
        /// true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetUserData(out int userData)
        {
            return Native.CX_WheelGetUserData(m_native, out userData) == 1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool HasPatch()
        {
            return Native.CX_WheelHasPatch(m_native) == 1;
        }

        /// <summary>
        /// Returns the native float unchanged; no clamping is applied here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float GetSkidVolume()
        {
            return Native.CX_WheelGetSkidVolume(m_native);
        }

        /// <summary>
        /// True only when the native call returns 1. smokeIntensity and smokeVelocity are separate
        /// reads and are not gated by this.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetSmoke()
        {
            return Native.CX_WheelGetSmoke(m_native) == 1;
        }

        /// <summary>
        /// All four vectors come from the native call. Rely on them only when the result is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetPatch(out Vector3 left, out Vector3 right, out Vector3 cnt, out Vector3 n)
        {
            return Native.CX_WheelGetPatch(m_native, out left, out right, out cnt, out n) == 1;
        }

        /// <summary>
        /// Same out-parameter contract as GetPatch, read through its own native call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetMarkPatch(out Vector3 left, out Vector3 right, out Vector3 cnt, out Vector3 n)
        {
            return Native.CX_WheelGetMarkPatch(m_native, out left, out right, out cnt, out n) == 1;
        }

        /// <summary>
        /// Unlike the neighbouring patch calls, this one is not marked for aggressive inlining.
        /// Check the result before using the vectors and plane.
        /// </summary>
        public bool GetDeform(out Vector3 patch_cnt, out Vector3 lat_deform_vec, out Vector3 long_deform_vec,
            out Plane vert_deform_plane)
        {
            return Native.CX_WheelGetDeform(m_native, out patch_cnt, out lat_deform_vec, out long_deform_vec,
                out vert_deform_plane) == 1;
        }

        public bool leftHanded
        {
            get => Native.CX_WheelGetLeftHanded(m_native) == 1;
            set => Native.CX_WheelSetLeftHanded(m_native, value ? 1 : 0);
        }

        /// <summary>
        /// Wraps the native material handle in a new NativeMaterial on each read rather than
        /// returning a cached one.
        /// </summary>
        public NativeMaterial patchMaterial => new NativeMaterial(Native.CX_WheelGetPatchMaterial(m_native));
    }
}

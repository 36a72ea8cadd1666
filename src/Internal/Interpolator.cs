/*
 * Keeps per-car copies of a fixed set of native float and vector readings so they can be blended
 * between physics steps. Fetch, called once per step, moves each current reading into the previous
 * slot and reads fresh ones through the getter tables. Interpolate then blends previous and
 * current by a factor and stores the result, which the Get methods return. While interpolation is
 * off, Fetch and Interpolate do nothing and the Get methods read the native car directly. Set
 * methods write through the setter tables and overwrite all three cached copies.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace PelvaLix.Internal
{
    internal sealed class Interpolator
    {
        /// <summary>
        /// Each value indexes the float tables and arrays, so s_floatGetter and s_floatSetter must
        /// stay in this order. Count only sizes the arrays and is not itself a property.
        /// </summary>
        internal enum FloatProp
        {
            RPM,
            Load,
            LongAccel,
            SideAccel,
            VertAccel,
            AngAccel,
            SteerAngle,
            Count
        }

        internal enum VectorProp
        {
            Velocity,
            AngularVelocity,
            Accel,
            Count
        }

        /// <summary>
        /// Adding a FloatProp member without a matching entry here makes Fetch and GetFloatProp
        /// throw an index error.
        /// </summary>
        private static readonly Func<IntPtr, float>[] s_floatGetter = new Func<IntPtr, float>[]
        {
            ptr => Native.CX_CarGetRPM(ptr),
            ptr => Native.CX_CarGetLoad(ptr),
            ptr => Native.CX_CarGetLongAccel(ptr),
            ptr => Native.CX_CarGetSideAccel(ptr),
            ptr => Native.CX_CarGetVertAccel(ptr),
            ptr => Native.CX_CarGetAngAccel(ptr),
            ptr => Native.CX_CarGetSteerAngle(ptr)
        };

        /// <summary>
        /// Only RPM is written to the native car. The other entries do nothing, so SetFloatProp for
        /// those properties changes just the cached values.
        /// </summary>
        private static readonly Action<IntPtr, float>[] s_floatSetter = new Action<IntPtr, float>[]
        {
            (ptr, val) => Native.CX_CarSetRPM(ptr, val),
            (ptr, val) => { },
            (ptr, val) => { },
            (ptr, val) => { },
            (ptr, val) => { },
            (ptr, val) => { },
            (ptr, val) => { },
        };

        private static readonly Func<IntPtr, Vector3>[] s_vectorGetter = new Func<IntPtr, Vector3>[]
        {
            ptr =>
            {
                Native.CX_CarGetVelocity(ptr, out var val);
                return val;
            },
            ptr =>
            {
                Native.CX_CarGetAngularVelocity(ptr, out var val);
                return val;
            },
            ptr =>
            {
                Native.CX_CarGetAccelVector(ptr, out var val);
                return val;
            }
        };

        /// <summary>
        /// Every entry here does nothing, so SetVectorProp only replaces the cached vectors.
        /// </summary>
        private static readonly Action<IntPtr, Vector3>[] s_vectorSetter = new Action<IntPtr, Vector3>[]
        {
            (ptr, val) => { },
            (ptr, val) => { },
            (ptr, val) => { },
        };

        private float[] m_prevFloats = new float[(int)FloatProp.Count];
        private float[] m_currFloats = new float[(int)FloatProp.Count];
        private float[] m_lerpFloats = new float[(int)FloatProp.Count];
        private Vector3[] m_prevVectors = new Vector3[(int)VectorProp.Count];
        private Vector3[] m_currVectors = new Vector3[(int)VectorProp.Count];
        private Vector3[] m_lerpVectors = new Vector3[(int)VectorProp.Count];
        private Car m_car;
        private bool m_interpolation = false;
        private bool m_firstFetch = true;

        internal bool interpolation
        {
            get => m_interpolation;
            // The flag turns on only if the car's Rigidbody is set to Interpolate. With any other
            // mode, setting true leaves it false.
            set => m_interpolation = value && m_car.getRigidbody.interpolation == RigidbodyInterpolation.Interpolate;
        }

        internal float lastInterpolationT;

        internal Interpolator(Car car)
        {
            m_car = car;
        }

        internal void Fetch()
        {
            if (m_interpolation == false)
                return;

            var carNative = m_car.GetNative();
            for (int i = 0, count = (int)FloatProp.Count; i < count; ++i)
            {
                m_prevFloats[i] = m_currFloats[i];
                m_currFloats[i] = s_floatGetter[i](carNative);
            }

            for (int i = 0, count = (int)VectorProp.Count; i < count; ++i)
            {
                m_prevVectors[i] = m_currVectors[i];
                m_currVectors[i] = s_vectorGetter[i](carNative);
            }

            // On the first fetch there is no earlier reading, so previous is set equal to current.
            // Otherwise the first blend would start from zero: an RPM of 800 would be drawn rising
            // from 0.
            if (m_firstFetch)
            {
                for (int i = 0, count = (int)FloatProp.Count; i < count; ++i)
                {
                    m_prevFloats[i] = m_currFloats[i];
                }

                for (int i = 0, count = (int)VectorProp.Count; i < count; ++i)
                {
                    m_prevVectors[i] = m_currVectors[i];
                }

                m_firstFetch = false;
            }
        }

        internal void Interpolate(float interpolationT)
        {
            // This is set before the early return so callers see 1 whenever interpolation is off,
            // the factor that yields the current reading.
            lastInterpolationT = 1.0f;
            if (m_interpolation == false)
                return;

            lastInterpolationT = interpolationT;
            for (int i = 0, count = (int)FloatProp.Count; i < count; ++i)
            {
                // The blend is unclamped. With previous 1000 and current 2000, t 0.25 gives 1250
                // and t 1.5 extrapolates to 2500.
                m_lerpFloats[i] = Mathf.LerpUnclamped(m_prevFloats[i], m_currFloats[i], interpolationT);
            }

            for (int i = 0, count = (int)VectorProp.Count; i < count; ++i)
            {
                m_lerpVectors[i] = Vector3.LerpUnclamped(m_prevVectors[i], m_currVectors[i], interpolationT);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal float GetFloatProp(FloatProp floatProp)
        {
            return m_interpolation
                ? m_lerpFloats[(int)floatProp]
                : s_floatGetter[(int)floatProp](m_car.GetNative());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetFloatProp(FloatProp floatProp, float val)
        {
            // All three copies take the new value, so Interpolate returns it at any t instead of
            // blending from the old one until the next Fetch shifts in a native reading.
            int i = (int)floatProp;
            s_floatSetter[i](m_car.GetNative(), val);
            m_prevFloats[i] = val;
            m_currFloats[i] = val;
            m_lerpFloats[i] = val;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Vector3 GetVectorProp(VectorProp vectorProp)
        {
            return m_interpolation
                ? m_lerpVectors[(int)vectorProp]
                : s_vectorGetter[(int)vectorProp](m_car.GetNative());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetVectorProp(VectorProp vectorProp, Vector3 val)
        {
            int i = (int)vectorProp;
            s_vectorSetter[i](m_car.GetNative(), val);
            m_prevVectors[i] = val;
            m_currVectors[i] = val;
            m_lerpVectors[i] = val;
        }
    }
}

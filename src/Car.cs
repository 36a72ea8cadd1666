/*
 * Wraps one native car in a scene component. Awake caches the transform and Rigidbody and builds
 * the interpolator that the readout properties go through. It then collects the eight serialized
 * wheel transforms into one array and registers the car with Simulator. Only after that call does
 * it read m_carNative and, if it is set, enable each native wheel that has a transform and give it
 * the wheel's car-local position. OnEnable and OnDisable keep m_isActive in step with the
 * component, and OnDestroy unregisters the car. The accessors need Awake to have run, since
 * m_wheels and m_interpolator are null until then.
 */
using System;
using System.Runtime.CompilerServices;
using PelvaLix.Internal;
using UnityEngine;

namespace PelvaLix
{
    /// <summary>
    /// Scene component that owns one native car for its lifetime and registers it with the
    /// Simulator, which steps it from the car's Rigidbody.
    /// </summary>
    [AddComponentMenu("PelvaLix/Core/Car")]
    [RequireComponent(typeof(Rigidbody))]
    public class Car : MonoBehaviour
    {
        /// <summary>
        /// Only slots with a transform get their native wheel switched on in Awake; the example
        /// fills the first four and leaves the rear1 and rear2 slots empty.
        /// </summary>
        [SerializeField] private Transform m_frontLeftWheel;
        [SerializeField] private Transform m_frontRightWheel;
        [SerializeField] private Transform m_rearLeftWheel;
        [SerializeField] private Transform m_rearRightWheel;
        [SerializeField] private Transform m_rear1LeftWheel;
        [SerializeField] private Transform m_rear1RightWheel;
        [SerializeField] private Transform m_rear2LeftWheel;
        [SerializeField] private Transform m_rear2RightWheel;

        internal IntPtr m_carNative;
        /// <summary>
        /// -1 marks a car that is not in the list; RayTraceBatcher passes this index to the ray
        /// tracer as the car's user data.
        /// </summary>
        internal int m_carListIndex = -1;
        internal bool m_isActive;
        internal Rigidbody m_cachedRigidbody;
        internal Transform m_cachedTransform;
        internal Interpolator m_interpolator;

        /// <summary>
        /// Indexed by WheelIndex; unassigned slots stay null and their native wheels stay disabled.
        /// </summary>
        private Transform[] m_wheels;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal IntPtr GetNative()
        {
            return m_carNative;
        }

        public Rigidbody getRigidbody => m_cachedRigidbody;

        public bool GetCarActive()
        {
            return m_isActive;
        }

        /// <summary>
        /// A new handle on each call, over the same native wheel.
        /// </summary>
        public Wheel GetWheel(WheelIndex wheelIndex)
        {
            return new Wheel(Native.CX_CarGetWheel(m_carNative, (int)wheelIndex));
        }

        public Transform GetWheelTransform(WheelIndex wheelIndex)
        {
            // Throws IndexOutOfRangeException for an index of 8 or more, and returns null for an
            // empty slot.
            return m_wheels[(int)wheelIndex];
        }

        public bool IsWheelActive(int wheelIndex)
        {
            // The null check runs first and short-circuits, so an empty slot never reaches the
            // native wheel.
            return m_wheels[wheelIndex] != null && GetWheel((WheelIndex)wheelIndex).enabled;
        }

        internal void Interpolate(float interpolationT)
        {
            m_interpolator.Interpolate(interpolationT);
        }

        /// <summary>
        /// The values below blend between the last two physics steps while the Rigidbody
        /// interpolates, and read the latest step otherwise.
        /// </summary>
        public float rpm
        {
            get => m_interpolator.GetFloatProp(Interpolator.FloatProp.RPM);
            set => m_interpolator.SetFloatProp(Interpolator.FloatProp.RPM, value);
        }

        public float load => m_interpolator.GetFloatProp(Interpolator.FloatProp.Load);
        public float longAccel => m_interpolator.GetFloatProp(Interpolator.FloatProp.LongAccel);
        public float sideAccel => m_interpolator.GetFloatProp(Interpolator.FloatProp.SideAccel);
        public float vertAccel => m_interpolator.GetFloatProp(Interpolator.FloatProp.VertAccel);
        public float angAccel => m_interpolator.GetFloatProp(Interpolator.FloatProp.AngAccel);
        public float steerAngle => m_interpolator.GetFloatProp(Interpolator.FloatProp.SteerAngle);
        public Vector3 velocity => m_interpolator.GetVectorProp(Interpolator.VectorProp.Velocity);
        public Vector3 angularVelocity => m_interpolator.GetVectorProp(Interpolator.VectorProp.AngularVelocity);
        public Vector3 accel => m_interpolator.GetVectorProp(Interpolator.VectorProp.Accel);

        private void Awake()
        {
            m_cachedTransform = transform;
            m_cachedRigidbody = GetComponent<Rigidbody>();
            m_interpolator = new Interpolator(this);
            m_interpolator.interpolation = true;

            // GetWheelTransform, IsWheelActive and the loop below all use a slot's position here
            // as its wheel index, so this order decides which transform belongs to which native
            // wheel.
            m_wheels = new[]
            {
                m_frontLeftWheel, m_frontRightWheel, m_rearLeftWheel, m_rearRightWheel,
                m_rear1LeftWheel, m_rear1RightWheel, m_rear2LeftWheel, m_rear2RightWheel
            };

            Simulator.AddCar(this);

            // While quitting the car gets no native handle, so its wheels are left alone.
            if (m_carNative != IntPtr.Zero)
            {
                for (int i = 0; i < m_wheels.Length; ++i)
                {
                    if (m_wheels[i] != null)
                    {
                        var wheel = GetWheel((WheelIndex)i);
                        wheel.enabled = true;
                        // InverseTransformPoint gives the point in the car's own space: with the
                        // car at (0, 1, 0), unrotated and unscaled, a wheel at (-0.8, 1, 1.3)
                        // becomes (-0.8, 0, 1.3).
                        wheel.topPos = m_cachedTransform.InverseTransformPoint(m_wheels[i].position);
                    }
                }
            }
        }

        private void OnEnable()
        {
            m_isActive = true;
        }

        private void OnDisable()
        {
            m_isActive = false;
        }

        private void OnDestroy()
        {
            Simulator.RemoveCar(this);
            // Reset after removal so the old index is not read as a place in the list.
            m_carListIndex = -1;
        }
    }
}

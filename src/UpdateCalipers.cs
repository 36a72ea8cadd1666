/*
 * Poses a car's brake caliper transforms from matrices supplied by native code, once per frame
 * after the simulator has posed the wheels. Serialized transforms are copied into an array indexed
 * by WheelIndex in Awake, and SetCaliper can replace any slot later. The handler is attached to
 * the simulator's OnUpdateWheelsEvent while the component is enabled and removed when disabled.
 */
using PelvaLix.Internal;
using UnityEngine;

namespace PelvaLix
{
    [RequireComponent(typeof(Car))]
    public sealed class UpdateCalipers : MonoBehaviour
    {
        [SerializeField] private Transform m_frontLeftCaliper;
        [SerializeField] private Transform m_frontRightCaliper;
        [SerializeField] private Transform m_rearLeftCaliper;
        [SerializeField] private Transform m_rearRightCaliper;
        [SerializeField] private Transform m_rear1LeftCaliper;
        [SerializeField] private Transform m_rear1RightCaliper;
        [SerializeField] private Transform m_rear2LeftCaliper;
        [SerializeField] private Transform m_rear2RightCaliper;

        private Car m_car;

        /// <summary>
        /// One slot per WheelIndex value; Awake fills eight named slots, and null slots are skipped
        /// when posing.
        /// </summary>
        private readonly Transform[] m_calipers = new Transform[(int)WheelIndex.Count];

        public void SetCaliper(WheelIndex wheelIndex, Transform caliperTransform)
        {
            m_calipers[(int)wheelIndex] = caliperTransform;
        }

        private void Awake()
        {
            m_car = GetComponent<Car>();

            SetCaliper(WheelIndex.FrontLeft, m_frontLeftCaliper);
            SetCaliper(WheelIndex.FrontRight, m_frontRightCaliper);
            SetCaliper(WheelIndex.RearLeft, m_rearLeftCaliper);
            SetCaliper(WheelIndex.RearRight, m_rearRightCaliper);

            SetCaliper(WheelIndex.Rear1Left, m_rear1LeftCaliper);
            SetCaliper(WheelIndex.Rear1Right, m_rear1RightCaliper);
            SetCaliper(WheelIndex.Rear2Left, m_rear2LeftCaliper);
            SetCaliper(WheelIndex.Rear2Right, m_rear2RightCaliper);
        }

        private void OnEnable()
        {
            // Reading instance here finds or creates the simulator if none exists yet.
            Singletone<Simulator>.instance.OnUpdateWheelsEvent += OnUpdateCalipers;
        }

        private void OnDisable()
        {
            // instance is null while quitting, so removal is skipped then.
            if (Singletone<Simulator>.instance != null)
            {
                Singletone<Simulator>.instance.OnUpdateWheelsEvent -= OnUpdateCalipers;
            }
        }

        private unsafe void OnUpdateCalipers()
        {
            const int wheelCount = (int)WheelIndex.Count;
            
            Matrix4x4* pCaliperTransform = stackalloc Matrix4x4[wheelCount];

            // Nothing is read or moved while the car is inactive; slots for inactive wheels or
            // without a transform are left as they are, and each pose takes its position from
            // column 3.
            if (m_car.GetCarActive())
            {
                Native.CX_CarGetCaliperMatrixArray(m_car.m_carNative, pCaliperTransform, wheelCount);

                for (int i = 0; i < wheelCount; ++i)
                {
                    if (m_car.IsWheelActive(i) && m_calipers[i] != null)
                    {
                        var caliperMatrix = pCaliperTransform[i];
                        m_calipers[i].SetPositionAndRotation(caliperMatrix.GetColumn(3), caliperMatrix.rotation);
                    }
                }
            }
        }
    }
}

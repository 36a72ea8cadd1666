/*
 * Ties a GameObject to one wheel of a Car. Init stores the car and index, and the other members
 * look them up on each access.
 */
using PelvaLix.Internal;
using UnityEngine;

namespace PelvaLix
{
    [AddComponentMenu("PelvaLix/Core/WheelAccessor")]
    public class WheelAccessor : MonoBehaviour
    {
        public WheelIndex wheelIndex { get; private set; }

        public Car car { get; private set; }

        /// <summary>
        /// Throws if used before Init, since car is still null.
        /// </summary>
        public Wheel wheel => car.GetWheel(wheelIndex);

        public bool isFront => wheelIndex.IsFront();

        public bool isLeft => wheelIndex.IsLeft();

        public Transform getTransform => car.GetWheelTransform(wheelIndex);

        public void Init(Car car, WheelIndex wheelIndex)
        {
            this.car = car;
            this.wheelIndex = wheelIndex;
        }
    }
}

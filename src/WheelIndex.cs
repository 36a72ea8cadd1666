/*
 * Numbers the wheels of up to four axles, left before right, with Count equal to eight, and adds
 * front and left tests on an index.
 */
namespace PelvaLix
{
    public enum WheelIndex
    {
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight,
        Rear1Left,
        Rear1Right,
        Rear2Left,
        Rear2Right,
        Count
    }
}

namespace PelvaLix.Internal
{
    internal static class WheelIndexExtensions
    {
        public static bool IsFront(this WheelIndex wheelIndex)
        {
            return wheelIndex == WheelIndex.FrontLeft || wheelIndex == WheelIndex.FrontRight;
        }

        /// <summary>
        /// Left wheels sit at the even indices.
        /// </summary>
        public static bool IsLeft(this WheelIndex wheelIndex)
        {
            // RearRight, 3, gives 3 & 1 = 1, so false; Count, 8, gives true.
            return ((int)wheelIndex & 1) == 0;
        }
    }
}

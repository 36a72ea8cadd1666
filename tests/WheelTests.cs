/*
 * Checks wheel handles against their native wheels. Two cars settle side by side for three
 * seconds, one with stiffer springs, and the test compares their heights, the sum of vertical
 * wheel forces and the contact patch of one wheel.
 */
using UnityEngine;
using Xunit;

namespace PelvaLix.Tests
{
    public class WheelTests : Scene
    {
        [Fact]
        public void WheelHandleSetsUpAndReportsItsNativeWheel()
        {
            AddSimulator();
            AddGround();
            var soft = AddCar(-4);
            var stiff = AddCar(4);
            // The loop walks every value from FrontLeft to RearRight, so it relies on the four
            // wheel indices being consecutive.
            for (var i = WheelIndex.FrontLeft; i <= WheelIndex.RearRight; ++i)
            {
                var wheel = stiff.GetWheel(i);
                wheel.springCoef = 80000;
            }
            Assert.Equal(80000, stiff.GetWheel(WheelIndex.RearLeft).springCoef);
            Run(3);
            // After 150 steps the stiffer springs compress less, so that car rests more than 3 cm
            // higher.
            Assert.True(Height(stiff) > Height(soft) + 0.03f);

            var weight = 0f;
            for (var i = WheelIndex.FrontLeft; i <= WheelIndex.RearRight; ++i)
            {
                weight += soft.GetWheel(i).vertForce.y;
            }
            // At rest the four vertical forces carry the car's weight: 1200 × 9.81 ≈ 11772 N,
            // checked to the nearest whole newton.
            Assert.Equal(1200 * 9.81f, weight, 0);

            // The patch centre lies on the ground top at y = 0 with an upward normal, and the
            // patch is 0.25 m wide from left edge to right edge.
            Assert.True(soft.GetWheel(WheelIndex.FrontLeft).GetPatch(out var left, out var right, out var cnt, out var n));
            Assert.Equal(0, cnt.y, 4);
            Assert.Equal(1, n.y);
            Assert.Equal(0.25f, right.x - left.x, 4);
        }
    }
}

/*
 * Checks that Graph.GetLines2D turns a wheel's spring settings into line segments for a graph. The
 * lines run from zero to the wheel's maximum spring length and lie on force = springCoef × length.
 * The count it reports is limited by the size of the buffer it is given.
 */
using Unity.Collections;
using Xunit;

namespace PelvaLix.Tests
{
    public class GraphTests : Scene
    {
        [Fact]
        public void SpringPageFollowsTheWheelAndTheBuffer()
        {
            AddSimulator();
            var car = AddCar();
            var wheel = car.GetWheel(WheelIndex.RearLeft);
            wheel.springCoef = 50000;
            wheel.maxSpringLen = 0.2f;

            // The buffer is zero-filled and holds 32 segments, which is more than the 16 the
            // spring graph needs, so the count reported is not capped by the buffer.
            var lines = new NativeArray<Line2D>(32, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            Graph.GetLines2D(car, 0, (int)WheelIndex.RearLeft, lines, out var numLines, out var gp);
            Assert.Equal(16, numLines);
            Assert.Equal(0, lines[0].start.x);
            Assert.Equal(0.2f, lines[15].end.x, 5);
            // Every point lies on force = springCoef × length, so the y of an end point is 50000
            // times its x.
            Assert.Equal(50000 * lines[7].end.x, lines[7].end.y, 2);
            Assert.Equal(0.2f, gp.max.x);
            // The graph bounds come from the wheel settings: 50000 N/m × 0.2 m = 10000 N at full
            // compression.
            Assert.Equal(10000, gp.max.y, 2);

            var shortLines = new NativeArray<Line2D>(4, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            // Only four segments fit in this buffer, so the reported count stops at 4 and does not
            // reach the full 16.
            Graph.GetLines2D(car, 0, (int)WheelIndex.RearLeft, shortLines, out numLines, out gp);
            Assert.Equal(4, numLines);
            shortLines.Dispose();

            // With 1 as the second argument, no lines come back for this wheel.
            Graph.GetLines2D(car, 1, (int)WheelIndex.RearLeft, lines, out numLines, out gp);
            Assert.Equal(0, numLines);
            lines.Dispose();
        }
    }
}

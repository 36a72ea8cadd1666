/*
 * Fills a caller-supplied NativeArray of Line2D with the graph lines for one car and page through
 * a single native call. The call also returns the number of lines written and a Graph2DParams
 * through out arguments.
 */
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine;
using Assert = UnityEngine.Assertions.Assert;
using NativeArrayUnsafeUtility = Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility;

namespace PelvaLix
{
    public static class Graph
    {
        public static void GetLines2D(
            Car car, int page, int contextParam, NativeArray<Line2D> lines, out int numLines, out Graph2DParams gp)
        {
            unsafe
            {
                numLines = 0;
                gp = new Graph2DParams();
                // The array's length is passed as the capacity so the native side knows how many
                // lines it can write. numLines and gp are assigned first because C# requires out
                // values to be set before they are passed on by ref.
                Internal.Native.CX_Graph_GetLines2D(car.GetNative(), page, contextParam,
                        (Line2D*)NativeArrayUnsafeUtility.GetUnsafePtr(lines), lines.Length,
                        ref numLines, ref gp);

            }
        }
    }
}

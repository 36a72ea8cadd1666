using UnityEngine;

namespace PelvaLix
{
    public struct Line2D
    {
        public Vector2 start;
        public Vector2 end;
    }

    /// <summary>
    /// The plotted range of a graph page.
    /// </summary>
    public struct Graph2DParams
    {
        public Vector2 min;
        public Vector2 max;
    }
}

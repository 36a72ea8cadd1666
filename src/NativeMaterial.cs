/*
 * Gives managed code a small handle on a native road material. The pointer is its only state, and
 * every property read or write goes straight to a Native call with that pointer, so nothing is
 * cached and each read fetches the current native value.
 */
using PelvaLix.Internal;

namespace PelvaLix
{
    /// <summary>
    /// Handle over a road material owned by the native core. Copies share the same native
    /// material.
    /// </summary>
    public struct NativeMaterial
    {
        /// <summary>
        /// A default NativeMaterial holds zero here; only internal code can set a pointer, through
        /// the constructor.
        /// </summary>
        private System.IntPtr m_native;

        internal NativeMaterial(System.IntPtr native)
        {
            m_native = native;
        }

        internal System.IntPtr GetNativePtr()
        {
            return m_native;
        }

        /// <summary>
        /// Checks only for zero, so it cannot tell whether a non-zero pointer still refers to a
        /// live native material.
        /// </summary>
        public bool isValid => m_native != System.IntPtr.Zero;

        /// <summary>
        /// Setting the surface type also loads that type's default values into the material.
        /// </summary>
        public SurfaceType surfaceType
        {
            // The native int is cast straight to SurfaceType, without checking that it names a
            // defined member.
            get => (SurfaceType)Native.CX_MaterialGetSurfaceType(m_native);
            set => Native.CX_MaterialSetSurfaceType(m_native, (int)value);
        }

        public float friction
        {
            get => Native.CX_MaterialGetFriction(m_native);
            set => Native.CX_MaterialSetFriction(m_native, value);
        }

        public float rollFriction
        {
            get => Native.CX_MaterialGetRollFriction(m_native);
            set => Native.CX_MaterialSetRollFriction(m_native, value);
        }

        public float bumpMin
        {
            get => Native.CX_MaterialGetBumpMin(m_native);
            set => Native.CX_MaterialSetBumpMin(m_native, value);
        }

        public float bumpMax
        {
            get => Native.CX_MaterialGetBumpMax(m_native);
            set => Native.CX_MaterialSetBumpMax(m_native, value);
        }

        public float bumpScale
        {
            get => Native.CX_MaterialGetBumpScale(m_native);
            set => Native.CX_MaterialSetBumpScale(m_native, value);
        }

        public float bump2Min
        {
            get => Native.CX_MaterialGetBump2Min(m_native);
            set => Native.CX_MaterialSetBump2Min(m_native, value);
        }

        public float bump2Max
        {
            get => Native.CX_MaterialGetBump2Max(m_native);
            set => Native.CX_MaterialSetBump2Max(m_native, value);
        }

        public float bump2Scale
        {
            get => Native.CX_MaterialGetBump2Scale(m_native);
            set => Native.CX_MaterialSetBump2Scale(m_native, value);
        }
    }
}

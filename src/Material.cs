/*
 * Keeps serialized surface parameters on a Unity component and copies them into a natively created
 * material handle. Awake creates the handle and pushes the fields into it, and SetParameters
 * stores new values and pushes them again. OnDestroy frees the handle. SetSurfaceDefaultParameters
 * copies in the values that a temporary native material reports once its surface type is set.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assert = UnityEngine.Assertions.Assert;

namespace PelvaLix
{
    [AddComponentMenu("PelvaLix/Core/Material")]
    public class Material : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal IntPtr GetNativePtr()
        {
            return m_nativeMaterial.GetNativePtr();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public NativeMaterial GetNative()
        {
            return m_nativeMaterial;
        }

        /// <summary>
        /// These serialized fields are the stored values, and SetupNativeMaterial copies them into
        /// m_nativeMaterial. Changing a field directly has no effect on the native side until the
        /// next push.
        /// </summary>
        [SerializeField] float m_rollFriction = 0.07f;
        [SerializeField] float m_bumpMin = -0.025f;
        [SerializeField] float m_bumpMax = 0.025f;
        [SerializeField] float m_bumpScale = 200;
        [SerializeField] float m_bump2Min = -0.01f;
        [SerializeField] float m_bump2Max = 0;
        [SerializeField] float m_bump2Scale = -40;
        [SerializeField] float m_friction = 1;
        [SerializeField] SurfaceType m_surfaceType = SurfaceType.Asphalt;
        [SerializeField] int m_userData = 0;
        /// <summary>
        /// Native handle created in Awake and released in OnDestroy. Every write to it is guarded
        /// by isValid.
        /// </summary>
        NativeMaterial m_nativeMaterial;

        public void SetSurfaceDefaultParameters()
        {
            // A throwaway native material is used so this component can read the values it reports
            // for m_surfaceType. The component's own handle is changed only through the push
            // inside SetParameters.
            var nativeMtl = new NativeMaterial(Internal.Native.CX_CreateMaterial());

            nativeMtl.surfaceType = m_surfaceType;
            SetParameters(nativeMtl.surfaceType, nativeMtl.friction, nativeMtl.rollFriction,
                nativeMtl.bumpMin, nativeMtl.bumpMax, nativeMtl.bumpScale,
                nativeMtl.bump2Min, nativeMtl.bump2Max, nativeMtl.bump2Scale);

            Internal.Native.CX_DestroyMaterial(nativeMtl.GetNativePtr());
        }

        public void SetParameters(SurfaceType surfaceType, float friction, float rollFriction,
            float bumpMin, float bumpMax, float bumpScale,
            float bump2Min, float bump2Max, float bump2Scale)
        {
            m_surfaceType = surfaceType;
            m_friction = friction;
            m_rollFriction = rollFriction;
            m_bumpMin = bumpMin;
            m_bumpMax = bumpMax;
            m_bumpScale = bumpScale;
            m_bump2Min = bump2Min;
            m_bump2Max = bump2Max;
            m_bump2Scale = bump2Scale;

            // This writes to the native handle only while it is valid. Before Awake, the values
            // are just stored and are applied when Awake runs.
            SetupNativeMaterial();
        }

        public int userData { get => m_userData; set => m_userData = value; }

        void Reset()
        {
            m_surfaceType = SurfaceType.Asphalt;
            // The surface type is reset to Asphalt before defaults are loaded, so the stored
            // values match that type.
            SetSurfaceDefaultParameters();
        }

        void Awake()
        {
            m_nativeMaterial = new NativeMaterial(Internal.Native.CX_CreateMaterial());

            SetupNativeMaterial();
        }

        void OnDestroy()
        {
            if (m_nativeMaterial.isValid)
            {
                Internal.Native.CX_DestroyMaterial(m_nativeMaterial.GetNativePtr());
                // Clears the freed handle so it is not destroyed or written to a second time.
                m_nativeMaterial = new NativeMaterial(IntPtr.Zero);
            }
        }

        void SetupNativeMaterial()
        {
            if (m_nativeMaterial.isValid)
            {
                m_nativeMaterial.surfaceType = m_surfaceType;
                m_nativeMaterial.rollFriction = m_rollFriction;
                m_nativeMaterial.friction = m_friction;
                m_nativeMaterial.bumpMin = m_bumpMin;
                m_nativeMaterial.bumpMax = m_bumpMax;
                m_nativeMaterial.bumpScale = m_bumpScale;
                m_nativeMaterial.bump2Min = m_bump2Min;
                m_nativeMaterial.bump2Max = m_bump2Max;
                m_nativeMaterial.bump2Scale = m_bump2Scale;
            }
        }

    }
}

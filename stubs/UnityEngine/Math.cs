// Stand-in for the Unity engine: the math types, in Unity's memory layouts.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);

        public float this[int index]
        {
            // Any index other than 0 or 1 reads or writes z here, unlike Unity, which throws
            // IndexOutOfRangeException for an index outside 0 to 2.
            get => index == 0 ? x : index == 1 ? y : z;
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else z = value;
            }
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN here from division by zero, unlike Unity, which returns the zero
        /// vector when the magnitude is very small.
        /// </summary>
        public Vector3 normalized => this / magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w (q x v) + 2 q x (q x v)
            var cx = q.y * v.z - q.z * v.y;
            var cy = q.z * v.x - q.x * v.z;
            var cz = q.x * v.y - q.y * v.x;
            return new Vector3(
                v.x + 2 * (q.w * cx + q.y * cz - q.z * cy),
                v.y + 2 * (q.w * cy + q.z * cx - q.x * cz),
                v.z + 2 * (q.w * cz + q.x * cy - q.y * cx));
        }
    }

    /// <summary>
    /// Stored column by column, as the native core reads and writes it; column 3 is the position.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4 { x = m00, y = m10, z = m20, w = m30 };
                case 1: return new Vector4 { x = m01, y = m11, z = m21, w = m31 };
                case 2: return new Vector4 { x = m02, y = m12, z = m22, w = m32 };
                // Any index other than 0 to 2 gives column 3 here, unlike Unity, which throws for
                // an index out of range.
                default: return new Vector4 { x = m03, y = m13, z = m23, w = m33 };
            }
        }

        public Quaternion rotation
        {
            get
            {
                float trace = m00 + m11 + m22, s;
                if (trace > 0)
                {
                    s = MathF.Sqrt(trace + 1) * 2;
                    return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4);
                }
                if (m00 > m11 && m00 > m22)
                {
                    s = MathF.Sqrt(1 + m00 - m11 - m22) * 2;
                    return new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
                }
                if (m11 > m22)
                {
                    s = MathF.Sqrt(1 + m11 - m00 - m22) * 2;
                    return new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s);
                }
                s = MathF.Sqrt(1 + m22 - m00 - m11) * 2;
                return new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4, (m10 - m01) / s);
            }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4
            {
                m00 = (1 - 2 * (q.y * q.y + q.z * q.z)) * s.x,
                m10 = 2 * (q.x * q.y + q.w * q.z) * s.x,
                m20 = 2 * (q.x * q.z - q.w * q.y) * s.x,
                m01 = 2 * (q.x * q.y - q.w * q.z) * s.y,
                m11 = (1 - 2 * (q.x * q.x + q.z * q.z)) * s.y,
                m21 = 2 * (q.y * q.z + q.w * q.x) * s.y,
                m02 = 2 * (q.x * q.z + q.w * q.y) * s.z,
                m12 = 2 * (q.y * q.z - q.w * q.x) * s.z,
                m22 = (1 - 2 * (q.x * q.x + q.y * q.y)) * s.z,
                m03 = pos.x,
                m13 = pos.y,
                m23 = pos.z,
                m33 = 1
            };
        }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
    }

    public struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }
}

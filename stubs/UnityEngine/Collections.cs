// Stand-in for the Unity engine: native arrays over unmanaged memory, and jobs that run at once
// on the calling thread.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        ClearMemory = 1
    }

    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    public unsafe struct NativeArray<T> : IDisposable where T : unmanaged
    {
        internal T* m_Buffer;
        private int m_Length;

        /// <summary>
        /// The allocator and options are ignored, and the memory is always zeroed.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Buffer = (T*)NativeMemory.AllocZeroed((nuint)length, (nuint)sizeof(T));
            m_Length = length;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        public T this[int index]
        {
            // Indices are not checked here, unlike Unity, which throws on an index out of range
            // when safety checks are on.
            get => m_Buffer[index];
            set => m_Buffer[index] = value;
        }

        public void Dispose()
        {
            NativeMemory.Free(m_Buffer);
            m_Buffer = null;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> array) where T : unmanaged => array.m_Buffer;
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> array) where T : unmanaged => array.m_Buffer;
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete()
        {
        }

        public static void ScheduleBatchedJobs()
        {
        }
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// Runs every index before it returns: no worker threads here.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default)
            where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; ++i)
            {
                jobData.Execute(i);
            }
            return dependsOn;
        }
    }
}

namespace Unity.Burst
{
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}

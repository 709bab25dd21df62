// Stand-in for the Unity engine: UnityEngine.Profiling.Profiler, answered from this process's .NET memory figures.
using System;

namespace UnityEngine.Profiling
{
    /// <summary>Memory figures of the running player, in bytes (taken from the .NET runtime of this process).</summary>
    public static class Profiler
    {
        /// <summary>Managed memory in use.</summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);

        /// <summary>Memory the runtime has reserved.</summary>
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;

        /// <summary>Managed heap in use.</summary>
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);

        /// <summary>Native memory of an object; the stand-in's objects hold only managed memory: 0.</summary>
        public static long GetRuntimeMemorySizeLong(Object o) => 0;
    }
}

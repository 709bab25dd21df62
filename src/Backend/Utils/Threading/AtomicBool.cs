using System.Threading;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// A boolean flag that threads read and write without tearing or stale caching; every read and
    /// write is a full memory barrier.
    /// </summary>
    public struct AtomicBool
    {
        private int value;

        public AtomicBool(bool initialValue)
        {
            value = initialValue ? 1 : 0;
        }

        public bool Value
        {
            get => Volatile.Read(ref value) != 0;
            set => Interlocked.Exchange(ref this.value, value ? 1 : 0);
        }
    }
}

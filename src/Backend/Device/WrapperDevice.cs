/*
 * Base for devices that combine other devices; the passed list is copied into an array when the
 * wrapper is built. Release is an empty hook that subclasses can override.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device
{
    public abstract class WrapperDevice : AbstractDevice
    {
        protected WrapperDevice(List<BaseDevice> wrappedDevices, IDeviceEnvironment settings)
            : base(settings, null)
        {
            SourceDevices = wrappedDevices.ToArray();
        }

        public override IEnumerable<BaseDevice> SourceDevices { get; }

        protected internal virtual void Release()
        {
        }
    }
}

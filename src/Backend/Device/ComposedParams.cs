using System.Linq;
using Sydenor.Backend.Device.Messages;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// <see cref="BaseParams"/> implementation that simplify handling of compound parameters.
    /// </summary>
    /// <example>
    /// // Usage for Cycling Power Measurement
    /// {
    ///   var powerParams = new Power12BitParams { ... };
    ///   var cadenceParams = new Cadence12BitParams { ... };
    ///   
    ///   // We will compose power and cadence to a single BLE message,
    ///   // which will contain both parameters
    ///   var composedPowerParams = new ComposedParams&lt;Power12BitParams, Cadence12BitParams&gt;(powerParams, cadenceParams);
    /// }
    /// </example>
    /// <typeparam name="T1">First parameter</typeparam>
    /// <typeparam name="T2">Second parameter</typeparam>
    public class ComposedParams<T1, T2>
        : BaseParams
            where T1 : BaseParams
            where T2 : BaseParams
    {
        /// <summary>
        /// First parameter
        /// </summary>
        public T1 Param1 { get; }

        /// <summary>
        /// Second parameter
        /// </summary>
        public T2 Param2 { get; }

        /// <summary>
        /// Neither parameter is null-checked here; a null surfaces only when the bytes are
        /// generated.
        /// </summary>
        public ComposedParams(T1 param1, T2 param2)
        {
            Param1 = param1;
            Param2 = param2;
        }

        /// <summary>
        /// Param1's bytes always come first, so swapping T1 and T2 changes the wire layout of the
        /// composed message.
        /// </summary>
        protected override byte[] GenerateBytes()
        {
            // Simply compound bytes of both parameters
            return Param1.ByteData.Concat(Param2.ByteData).ToArray();
        }
    }
}

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A platform error code, the error domain that gives the code its meaning, and a description.
    /// </summary>
    public class BleHwInterfaceError
    {
        public BleHwInterfaceError(int code, string domain, string description)
        {
            Code = code;
            Domain = domain;
            Description = description;
        }

        public int Code { get; }

        public string Domain { get; }

        public string Description { get; }

        public override string ToString()
        {
            return $"{Domain} 0x{Code:X}: {Description}";
        }
    }
}

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Manufacturer, model number and hardware revision reported by an ANT+ device.
    /// </summary>
    public struct ModelIdentification
    {
        public ManufacturerId RawManufacturerId { get; set; }
        public ushort RawModelNumber { get; set; }
        public byte RawHwRevision { get; set; }

        public override string ToString()
        {
            return $"{RawManufacturerId}-{RawModelNumber}-{RawHwRevision}";
        }
    }
}

/*
 * Decodes the heart rate product info page into a ProductInfo value that holds the hardware,
 * software and model numbers taken from bytes 1, 2 and 3.
 */
namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateProductInfoPageValue : BaseHeartRatePageValue
    {
        public ProductInfo ProductInfo { get; }
        
        public HeartRateProductInfoPageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.ProductInfo0X03);

            // The argument order follows the constructor: byte 1 is hardware, byte 2 is software
            // and byte 3 is model.
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }
    }

    public readonly struct ProductInfo
    {
        public byte HwNumber { get; }
        public byte SwNumber { get; }
        public byte ModelNumber { get; }

        public ProductInfo(byte hwNumber, byte swNumber, byte modelNumber)
        {
            HwNumber = hwNumber;
            SwNumber = swNumber;
            ModelNumber = modelNumber;
        }
    }
}

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// System weight as the four bytes a trainer reports and accepts back unchanged.
    /// </summary>
    public class SystemWeightParams : BaseParams
    {
        private const int Size = 4;

        public SystemWeightParams(byte[] data) : base(data, Size)
        {
        }

        /// <summary>
        /// The bytes are always given to the constructor, so this only hands back a copy of them.
        /// </summary>
        protected override byte[] GenerateBytes() => (byte[]) ByteData.Clone();
    }
}

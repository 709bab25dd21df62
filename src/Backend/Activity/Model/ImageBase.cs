/*
 * Base holding a name and encoded image bytes, both set once at construction.
 */
namespace Sydenor.Backend.Activity.Model
{
    public class ImageBase
    {
        public string Name { get; }
        public byte[] ImageData { get; }

        public ImageBase(string name, byte[] imageData)
        {
            Name = name;

            ImageData = imageData;
        }
    }
}

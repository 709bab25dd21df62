/*
 * Video source None as zero, Stream or File.
 */
namespace Sydenor.UI.Video
{
    public enum VideoSource
    {
        None,
        Stream,
        File
    }
}

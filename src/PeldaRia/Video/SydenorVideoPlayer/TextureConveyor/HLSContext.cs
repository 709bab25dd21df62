using System.Runtime.InteropServices;

namespace PeldaRia.Video.SydenorVideoPlayer.TextureConveyor
{
    /// <summary>
    /// FFmpeg's HLS demuxer state, reached only through a pointer that FFmpeg hands out; its
    /// fields are never read from managed code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HLSContext
    {
    }
}

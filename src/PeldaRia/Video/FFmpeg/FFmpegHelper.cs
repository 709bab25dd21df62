using FFmpeg.AutoGen;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg {

    unsafe static class FFmpegHelper {

        /// <summary>
        /// FFmpeg's AVERROR_EXIT: a blocking call stopped because its interrupt callback asked it to.
        /// </summary>
        internal const int AVERROR_EXIT = -('E' | ('X' << 8) | ('I' << 16) | ('T' << 24));

        /// <summary>
        /// The native libraries are looked up in the Plugins/x86_64 folder next to StreamingAssets.
        /// </summary>
        internal static void RegisterFFmpegBinaries() {
            global::FFmpeg.AutoGen.ffmpeg.RootPath = Application.streamingAssetsPath.Replace("StreamingAssets", "Plugins/x86_64");
        }

        /// <summary>
        /// Opens url with a decoder's interrupt callback, whose opaque is the decoder's handle, and
        /// reads its stream info; a failed open throws.
        /// </summary>
        internal static AVFormatContext* OpenInput(string url, AVIOInterruptCB_callback interruptCallback, GCHandle decoderHandle) {
            var pFormatContext = ffmpeg.avformat_alloc_context();
            pFormatContext->interrupt_callback.callback = interruptCallback;
            pFormatContext->interrupt_callback.opaque = (void*)GCHandle.ToIntPtr(decoderHandle);
            ffmpeg.avformat_open_input(&pFormatContext, url, null, null).ThrowExceptionIfError();
            ffmpeg.avformat_find_stream_info(pFormatContext, null).ThrowExceptionIfError();
            return pFormatContext;
        }

    /// <summary>
    /// Throws an exception with the error message if the given code is negative, otherwise returns the code.
    /// </summary>
    internal static int ThrowExceptionIfError(this int error) {
      if (error < 0) {
        throw new ApplicationException(av_strerror(error));
      }
      return error;
    }

    private static string av_strerror(int error) {
      var bufferSize = 1024;
      // The message buffer lives on the stack and is 1024 bytes; FFmpeg writes a null-terminated
      // string into it, which is then read as ANSI.
      var buffer = stackalloc byte[bufferSize];
      ffmpeg.av_strerror(error, buffer, (ulong)bufferSize);
      return Marshal.PtrToStringAnsi((IntPtr)buffer);
    }

  }

}

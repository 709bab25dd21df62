/*
 * Disposable FFmpeg video decoder contract: frame index and size, codec name, pixel format,
 * seeking by frame, pulling decoded frames through a try-style out parameter, and context details.
 */
using System;
using System.Collections.Generic;
using FFmpeg.AutoGen;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg
{
    public interface IVideoStreamDecoder : IDisposable
    {
        int FrameIndex { get; }
        Vector2Int FrameSize { get; }
        string CodecName { get; }
        AVPixelFormat PixelFormat { get; }

        void Seek(int frame);
        bool TryDecodeNextFrame(out AVFrame frame);
        IReadOnlyDictionary<string, string> GetContextInfo();
    }
}

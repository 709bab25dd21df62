/*
 * Converts decoded FFmpeg frames to another size and pixel format with swscale and uploads them
 * into Unity textures. VideoFrameConverter keeps a pool of five unmanaged destination buffers:
 * Convert takes the first free one and scales into it. That buffer goes back to the free list
 * after ConvertTexture has copied it into a texture, or through DropFrame. VideoFrameConverterHLS
 * does the same with one buffer that every Convert overwrites. Dispose on either frees the
 * unmanaged memory and the scaling context once, under RenderThLock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg
{
    public sealed class VideoFrameConverter : IDisposable
    {
        /// <summary>
        /// One destination image: the unmanaged allocation, the plane pointers and line sizes that
        /// av_image_fill_arrays derived from it, and the index of the frame last converted into it.
        /// </summary>
        public class BufferFrame
        {
            public nint _convertedFrameBufferPtr;

            public byte_ptrArray4 _dstData;

            public int_array4 _dstLinesize;

            public int FrameIndex;
        }

        /// <summary>
        /// Number of frames that can be converted but not yet uploaded or dropped; Convert throws
        /// when all of them are out.
        /// </summary>
        private const int BufferSize = 5;

        private readonly unsafe SwsContext* _pConvertContext;

        public AVPixelFormat SourcePixelFormat { get; }

        public bool Disposed { get; private set; }

        public object RenderThLock { get; private set; } = new object();

        /// <summary>
        /// Size in bytes of one destination image with 1-byte row alignment; for example, 1920 x
        /// 1080 at 4 bytes a pixel is 8,294,400. Every pool buffer has this size.
        /// </summary>
        readonly int bufferByteSize;

        BufferFrame[] vbuffer = new BufferFrame[BufferSize];

        /// <summary>
        /// Buffers not holding a converted frame; Convert removes from the front, while DropFrame
        /// and ConvertTexture append at the back.
        /// </summary>
        List<BufferFrame> freeBuffers = new List<BufferFrame>();

        public unsafe VideoFrameConverter(Vector2Int sourceSize, AVPixelFormat sourcePixelFormat,
            Vector2Int destinationSize, AVPixelFormat destinationPixelFormat)
        {
            SourcePixelFormat = sourcePixelFormat;
            // SWS_BILINEAR selects the bilinear scaler in the swscale flag set.
            _pConvertContext = ffmpeg.sws_getContext(sourceSize.x, sourceSize.y, sourcePixelFormat, destinationSize.x,
                destinationSize.y, destinationPixelFormat, ffmpeg.SWS_BILINEAR, null, null, null);
            // Throws before any unmanaged buffer is allocated, so a failed construction leaves
            // none behind.
            if (_pConvertContext == null)
            {
                throw new ApplicationException("Could not initialize the conversion context.");
            }

            int convertedFrameBufferSize = ffmpeg.av_image_get_buffer_size(destinationPixelFormat, destinationSize.x, destinationSize.y, 1);
            bufferByteSize = convertedFrameBufferSize;

            for (int i = 0; i < BufferSize; i++)
            {
                BufferFrame bf = new BufferFrame();

                bf._convertedFrameBufferPtr = Marshal.AllocHGlobal(convertedFrameBufferSize);
                bf._dstData = new byte_ptrArray4();
                bf._dstLinesize = new int_array4();

                // With alignment 1 and the buffer pointer given, plane 0 starts at the start of
                // the allocation and rows are packed without padding, which is what the upload in
                // ConvertTexture relies on.
                ffmpeg.av_image_fill_arrays(ref bf._dstData, ref bf._dstLinesize,  (byte*)(void*) bf._convertedFrameBufferPtr,
                    destinationPixelFormat, destinationSize.x, destinationSize.y, 1);

                vbuffer[i] = bf;
            }

            freeBuffers.AddRange(vbuffer);
        }

        public bool CanBuffer
        {
            get
            {
                return freeBuffers.Count > 0;
            }
        }

        /// <summary>
        /// Returns a frame to the pool without uploading it. Every frame from Convert must come
        /// back exactly once, here or through ConvertTexture, because the list does not check for
        /// duplicates.
        /// </summary>
        public void DropFrame(VideoFrameConverter.BufferFrame frame)
        {   
            freeBuffers.Add(frame);
        }

        public unsafe void ConvertTexture(Texture2D texture, VideoFrameConverter.BufferFrame f)
        {
            // Uploads the whole destination buffer, sized from the destination size and format.
            texture.LoadRawTextureData((IntPtr)(void*)f._dstData[0], bufferByteSize);
            // Apply sends the copied bytes to the GPU; only after that is the buffer handed back
            // for reuse.
            texture.Apply();
            freeBuffers.Add(f);
        }

        public unsafe VideoFrameConverter.BufferFrame Convert(AVFrame sourceFrame, int index)
        {
            // Callers are expected to check CanBuffer first; when all five buffers are out, this
            // throws.
            if(!CanBuffer)
            {
                throw new ApplicationException("no free frame buffer!");   
            }
      
            VideoFrameConverter.BufferFrame f = freeBuffers[0];
            freeBuffers.RemoveAt(0);
            f.FrameIndex = index;

            // The whole source frame is scaled as one slice, starting at row 0 and covering
            // sourceFrame.height rows.
            ffmpeg.sws_scale(_pConvertContext, sourceFrame.data, sourceFrame.linesize, 0, sourceFrame.height, f._dstData, f._dstLinesize);

            return f;
        }

        public unsafe void Dispose()
        {
            lock (RenderThLock)
            {
                // Later calls return at once, so the buffers and the context are freed only once.
                if (Disposed) return;

                for (int i = 0; i < vbuffer.Length; i++)
                {
                    Marshal.FreeHGlobal(vbuffer[i]._convertedFrameBufferPtr);
                }

                ffmpeg.sws_freeContext(_pConvertContext);
                Disposed = true;
            }
        }
    }

    public sealed class VideoFrameConverterHLS : IDisposable
    {
        private readonly unsafe SwsContext* _pConvertContext;

        /// <summary>
        /// The only destination buffer. Every Convert returns this same object, so its contents
        /// last only until the next Convert.
        /// </summary>
        public VideoFrameConverter.BufferFrame lastBufferFrame;

        public AVPixelFormat SourcePixelFormat { get; }

        public bool Disposed { get; private set; }

        public object RenderThLock { get; private set; } = new object();

        /// <summary>
        /// Holds the source size, not the destination size.
        /// </summary>
        public Vector2Int sz;

        private readonly int bufferByteSize;

        public unsafe VideoFrameConverterHLS(Vector2Int sourceSize, AVPixelFormat sourcePixelFormat,
            Vector2Int destinationSize, AVPixelFormat destinationPixelFormat)
        {
            SourcePixelFormat = sourcePixelFormat;
            _pConvertContext = ffmpeg.sws_getContext(sourceSize.x, sourceSize.y, sourcePixelFormat, destinationSize.x,
                destinationSize.y, destinationPixelFormat, ffmpeg.SWS_BILINEAR, null, null, null);
            if (_pConvertContext == null)
            {
                throw new ApplicationException("Could not initialize the conversion context.");
            }

            int convertedFrameBufferSize = ffmpeg.av_image_get_buffer_size(destinationPixelFormat, destinationSize.x, destinationSize.y, 1);
            sz = new Vector2Int(sourceSize.x, sourceSize.y);
            bufferByteSize = convertedFrameBufferSize;

            lastBufferFrame = new VideoFrameConverter.BufferFrame();

            lastBufferFrame._convertedFrameBufferPtr = Marshal.AllocHGlobal(convertedFrameBufferSize);
            lastBufferFrame._dstData = new byte_ptrArray4();
            lastBufferFrame._dstLinesize = new int_array4();

            ffmpeg.av_image_fill_arrays(ref lastBufferFrame._dstData, ref lastBufferFrame._dstLinesize, (byte*)(void*) lastBufferFrame._convertedFrameBufferPtr,
                destinationPixelFormat, destinationSize.x, destinationSize.y, 1);
        }

        /// <summary>
        /// Unlike the pooled converter, nothing is handed back here, because the single buffer is
        /// never taken out.
        /// </summary>
        public unsafe void ConvertTexture(Texture2D texture, VideoFrameConverter.BufferFrame f)
        {
            texture.LoadRawTextureData((IntPtr)(void*)f._dstData[0], bufferByteSize);
            texture.Apply();
        }

        public unsafe VideoFrameConverter.BufferFrame Convert(AVFrame sourceFrame, int index)
        {
            VideoFrameConverter.BufferFrame f = lastBufferFrame;
            f.FrameIndex = index;

            ffmpeg.sws_scale(_pConvertContext, sourceFrame.data, sourceFrame.linesize, 0, sourceFrame.height, f._dstData, f._dstLinesize);

            return f;
        }

        public unsafe void Dispose()
        {
            lock (RenderThLock)
            {
                if (Disposed) return;

                Marshal.FreeHGlobal(lastBufferFrame._convertedFrameBufferPtr);

                ffmpeg.sws_freeContext(_pConvertContext);
                Disposed = true;
            }
        }
    }
}

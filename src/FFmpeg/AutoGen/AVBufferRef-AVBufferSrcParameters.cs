 
 /*
  * Managed layouts of FFmpeg buffer, buffer-sink and buffer-source structs, holding raw pointers
  * into native memory. Field order is the memory layout.
  */
 namespace FFmpeg.AutoGen
 {
     public unsafe struct AVBufferRef
     {
         public AVBuffer* buffer;
 
         public byte* data;
 
         /// <summary>
         /// An unsigned 64-bit byte count.
         /// </summary>
         public ulong size;
     }
 
     public unsafe struct AVBufferSinkParams
     {
         public AVPixelFormat* pixel_fmts;
     }
 
     public unsafe struct AVBufferSrcParameters
     {
         public int format;
 
         public AVRational time_base;
 
         public int width;
 
         public int height;
 
         public AVRational sample_aspect_ratio;
 
         public AVRational frame_rate;
 
         public AVBufferRef* hw_frames_ctx;
 
         public int sample_rate;
 
         public ulong channel_layout;
     }
 }

 /*
  * Managed layouts and enums for native FFmpeg types: bitrate properties, chapters, chroma
  * locations and the AVClass descriptor. It also declares delegate types marked for the C calling
  * convention so they can be marshalled to and from native function pointers. Struct fields keep
  * declaration order in memory, so their sequence must stay as written.
  */
 using System.Runtime.InteropServices;
 
 namespace FFmpeg.AutoGen
 {
     public unsafe struct AVCPBProperties
     {
         public long max_bitrate;
 
         public long min_bitrate;
 
         public long avg_bitrate;
 
         public long buffer_size;
 
         public ulong vbv_delay;
     }
 
     public unsafe struct AVChapter
     {
         public long id;
 
         public AVRational time_base;
 
         public long start;
 
         public long end;
 
         public AVDictionary* metadata;
     }
 
     public enum AVChromaLocation
     {
         AVCHROMA_LOC_UNSPECIFIED = 0,
         AVCHROMA_LOC_LEFT = 1,
         AVCHROMA_LOC_CENTER = 2,
         AVCHROMA_LOC_TOPLEFT = 3,
         AVCHROMA_LOC_TOP = 4,
         AVCHROMA_LOC_BOTTOMLEFT = 5,
         AVCHROMA_LOC_BOTTOM = 6,
         /// <summary>
         /// NB is 7, one past BOTTOM at 6, which equals the number of locations declared before it.
         /// </summary>
         AVCHROMA_LOC_NB = 7,
     }
 
     public unsafe struct AVClass
     {
         public byte* class_name;
 
         public AVClass_item_name_func item_name;
 
         public AVOption* option;
 
         /// <summary>LIBAVUTIL_VERSION with which this structure was created.
         /// This is used to allow fields to be added without requiring major
         /// version bumps everywhere.</summary>
         public int version;
 
         public int log_level_offset_offset;
 
         public int parent_log_context_offset;
 
         public AVClassCategory category;
 
         public AVClass_get_category_func get_category;
 
         public AVClass_query_ranges_func query_ranges;
 
         public AVClass_child_next_func child_next;
 
         public AVClass_child_class_iterate_func child_class_iterate;
     }
 
     public enum AVClassCategory
     {
         AV_CLASS_CATEGORY_NA = 0,
         AV_CLASS_CATEGORY_INPUT = 1,
         AV_CLASS_CATEGORY_OUTPUT = 2,
         AV_CLASS_CATEGORY_MUXER = 3,
         AV_CLASS_CATEGORY_DEMUXER = 4,
         AV_CLASS_CATEGORY_ENCODER = 5,
         AV_CLASS_CATEGORY_DECODER = 6,
         AV_CLASS_CATEGORY_FILTER = 7,
         AV_CLASS_CATEGORY_BITSTREAM_FILTER = 8,
         AV_CLASS_CATEGORY_SWSCALER = 9,
         AV_CLASS_CATEGORY_SWRESAMPLER = 10,
         /// <summary>
         /// The device categories jump from 10 to 40. NB = 46 is therefore one past the highest
         /// value, 45, and not a count, since 17 members precede it.
         /// </summary>
         AV_CLASS_CATEGORY_DEVICE_VIDEO_OUTPUT = 40,
         AV_CLASS_CATEGORY_DEVICE_VIDEO_INPUT = 41,
         AV_CLASS_CATEGORY_DEVICE_AUDIO_OUTPUT = 42,
         AV_CLASS_CATEGORY_DEVICE_AUDIO_INPUT = 43,
         AV_CLASS_CATEGORY_DEVICE_OUTPUT = 44,
         AV_CLASS_CATEGORY_DEVICE_INPUT = 45,
         AV_CLASS_CATEGORY_NB = 46,
     }
 
     /// <summary>
     /// Cdecl tells the marshaller to use the C calling convention when one of these delegates is
     /// converted to or from a native function pointer.
     /// </summary>
     [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
     public unsafe delegate AVClass* AVClass_child_class_iterate(void** iter);
 
     [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
     public unsafe delegate void* AVClass_child_next(void* obj, void* prev);
 
     [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
     public unsafe delegate AVClassCategory AVClass_get_category(void* ctx);
 
     [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
     public unsafe delegate string AVClass_item_name(void* ctx);
 
     /// <summary>
     /// The key argument is marshalled as a UTF-8 string, so non-ASCII option names reach native
     /// code as UTF-8 bytes. The AVOptionRanges** parameter lets the callee write back a pointer.
     /// </summary>
     [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
     public unsafe delegate int AVClass_query_ranges(AVOptionRanges** p0, void* obj, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, int flags);
 }

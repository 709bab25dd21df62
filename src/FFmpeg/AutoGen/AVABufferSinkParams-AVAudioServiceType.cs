 
 /*
  * Managed copies of native FFmpeg declarations: a struct of pointers to audio format lists and
  * three enums of fixed numeric codes. C# structs are laid out in declaration order by default, so
  * reordering the fields changes the memory layout.
  */
 namespace FFmpeg.AutoGen
 {
     public unsafe struct AVABufferSinkParams
     {
         public AVSampleFormat* sample_fmts;
 
         public long* channel_layouts;
 
         public int* channel_counts;
 
         public int all_channel_counts;
 
         public int* sample_rates;
     }
 
     public enum AVActiveFormatDescription
     {
         /// <summary>
         /// Members without an initializer take the previous value plus one. SAME is 8, followed by
         /// 9, 10 and 11. AV_AFD_4_3_SP_14_9 restarts at 13, and the two after it are 14 and 15, so
         /// 12 is unused.
         /// </summary>
         AV_AFD_SAME = 8,
         AV_AFD_4_3,
         AV_AFD_16_9,
         AV_AFD_14_9,
         AV_AFD_4_3_SP_14_9 = 13,
         AV_AFD_16_9_SP_14_9,
         AV_AFD_SP_4_3,
     }
 
     public enum AVAppToDevMessageType
     {
         AV_APP_TO_DEV_NONE = 0x4E4F4E45,
         AV_APP_TO_DEV_WINDOW_SIZE = 0X47454F4D,
         AV_APP_TO_DEV_WINDOW_REPAINT = 0X52455041,
         /// <summary>
         /// Each code packs four characters into an int, first character in the top byte. For
         /// example, 'P' is 0x50, so ('P' &lt;&lt; 24) fills bits 24 to 31 with 0x50.
         /// </summary>
         AV_APP_TO_DEV_PAUSE = ('P' << 24) | ('A' << 16) | ('U' << 8) | ' ',
         AV_APP_TO_DEV_PLAY = ('P' << 24) | ('L' << 16) | ('A' << 8) | 'Y',
         AV_APP_TO_DEV_TOGGLE_PAUSE = ('P' << 24) | ('A' << 16) | ('U' << 8) | 'T',
         AV_APP_TO_DEV_SET_VOLUME = ('S' << 24) | ('V' << 16) | ('O' << 8) | 'L',
         AV_APP_TO_DEV_MUTE = (' ' << 24) | ('M' << 16) | ('U' << 8) | 'T',
         AV_APP_TO_DEV_UNMUTE = ('U' << 24) | ('M' << 16) | ('U' << 8) | 'T',
         AV_APP_TO_DEV_TOGGLE_MUTE = ('T' << 24) | ('M' << 16) | ('U' << 8) | 'T',
         AV_APP_TO_DEV_GET_VOLUME = ('G' << 24) | ('V' << 16) | ('O' << 8) | 'L',
         AV_APP_TO_DEV_GET_MUTE = ('G' << 24) | ('M' << 16) | ('U' << 8) | 'T',
     }
 
     public enum AVAudioServiceType
     {
         AV_AUDIO_SERVICE_TYPE_MAIN = 0,
         AV_AUDIO_SERVICE_TYPE_EFFECTS = 1,
         AV_AUDIO_SERVICE_TYPE_VISUALLY_IMPAIRED = 2,
         AV_AUDIO_SERVICE_TYPE_HEARING_IMPAIRED = 3,
         AV_AUDIO_SERVICE_TYPE_DIALOGUE = 4,
         AV_AUDIO_SERVICE_TYPE_COMMENTARY = 5,
         AV_AUDIO_SERVICE_TYPE_EMERGENCY = 6,
         AV_AUDIO_SERVICE_TYPE_VOICE_OVER = 7,
         AV_AUDIO_SERVICE_TYPE_KARAOKE = 8,
         AV_AUDIO_SERVICE_TYPE_NB = 9,
     }
 }

/*
 * Shows frames from an IFrameProvider on a plane whose material blends the two latest frames for
 * interpolation. The owner calls UpdateCurrentFrame each frame; it syncs settings to an HLS
 * provider, restarts a stream that needs a reset, then calls FrameProviderFrameDecoded, which is
 * also wired to the HLS provider's decode event. That method renders each new frame into one of
 * two textures, alternated by switchBuffer, and works out a fractional playback position.
 * LateUpdate then binds the newest texture, its predecessor and the blend shift to the shader.
 * OpenVideo keeps a copy of the last frame on screen until the new stream's first frame arrives.
 */
using System;
using PeldaRia.Configurations;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.Video;
using PeldaRia.Video.FFmpeg;
using PeldaRia.Video.Layers.VideoPlayers;
using PeldaRia.UI.Controller;
using System.Collections.Generic;

namespace PeldaRia.Video.SydenorVideoPlayer {

  public class SydenorVideoPlayer : MonoBehaviourWithLog, IVideoPlayer {

    /// <summary>
    /// Shader property IDs looked up once and reused for every material call.
    /// </summary>
    private struct ShaderID {
      public static int previousFrame = Shader.PropertyToID("_PreviousFrame");
      public static int currentFrame = Shader.PropertyToID("_CurrentFrame");
      public static int displacement = Shader.PropertyToID("_MaxDisplacement");
      public static int shift = Shader.PropertyToID("_Shift");
      public static int flip = Shader.PropertyToID("_Flip");

      public static int videoResolution = Shader.PropertyToID("_VideoResolution");
      public static int textureResolution = Shader.PropertyToID("_TextureResolution");
      public static int screenResolution = Shader.PropertyToID("_ScreenResolution");
    }

    private struct ShaderKeyword {
      public static string interpolate = "INTERPOLATE";
      public static string useFlow = "USE_FLOW";
    }

    private Vector2Int videoResolution = Vector2Int.zero;
    private Vector2Int textureResolution = Vector2Int.zero;
    /// <summary>
    /// Keyed by texture height; InitializeTextures empties both before adding, so each holds at
    /// most one entry at a time.
    /// </summary>
    private Dictionary<int, Texture> currentTextureByRes = new Dictionary<int, Texture>();
    private Dictionary<int, Texture> previousTextureByRes = new Dictionary<int, Texture>();

    private bool initializedTextures = false;
    private bool initializedParams = false;

    /// <summary>
    /// When true, previousTexture holds the newest frame and currentTexture the older one; every
    /// binding and copy below reads the two slots through this flag.
    /// </summary>
    private bool switchBuffer = false;

    /// <summary>
    /// Maximum pixel displacement passed to the shader, chosen from the frame width in
    /// InitializeParams.
    /// </summary>
    private int displacement = 0;

    public bool HWAccelerated { get; private set; } = true;

    public bool AutoQualityAllTime { get; private set; } = true;

    public int QualityDownCounter { get; set; } = 0;

    private QualityGaMetrics qualityGaMetrics = new QualityGaMetrics();

    public float TimeFor1440 { get { return qualityGaMetrics.TimeFor1440; } }
    public float TimeFor1080 { get { return qualityGaMetrics.TimeFor1080; } }
    public float TimeFor720 { get { return qualityGaMetrics.TimeFor720; } }
    public float TimeFor540 { get { return qualityGaMetrics.TimeFor540; } }
    public float TimeFor360 { get { return qualityGaMetrics.TimeFor360; } }
    public float TimeForOther { get { return qualityGaMetrics.TimeForOther; } }
    public int SwitchTo1440 { get { return qualityGaMetrics.SwitchTo1440; } }
    public int SwitchTo1080 { get { return qualityGaMetrics.SwitchTo1080; } }
    public int SwitchTo720 { get { return qualityGaMetrics.SwitchTo720; } }
    public int SwitchTo540 { get { return qualityGaMetrics.SwitchTo540; } }
    public int SwitchTo360 { get { return qualityGaMetrics.SwitchTo360; } }
    public int SwitchToOther { get { return qualityGaMetrics.SwitchToOther; } }


    public bool AutoQualityControlEnabled { get; set; } = true;
    public bool UseAdaptiveQuality { get; set; }
    public int PreferedVideoQuality { get; set; } = 1080;

    private bool interpolate = false;
    private bool useFlow = false;

    public int StreamFrameCount { get; set; } = 0;

    /// <summary>
    /// Indices at or past StreamFrameCount belong to the rear half and are folded back: with
    /// StreamFrameCount 1000, a local frame of 1250 reports 250.
    /// </summary>
    public float CurrentFrame {
      get {
        return LocalCurrentFrame < StreamFrameCount ? LocalCurrentFrame : LocalCurrentFrame - StreamFrameCount;
      }
    }
    public float TargetFrame {
      get {
        return FrameProvider.TargetFrame < StreamFrameCount ? FrameProvider.TargetFrame : FrameProvider.TargetFrame - StreamFrameCount;
      }
      // Seeking with IntendedRear set shifts into the rear half: a value of 250 with
      // StreamFrameCount 1000 targets provider frame 1250.
      set {
        FrameProvider.TargetFrame = IntendedRear ? value + StreamFrameCount : value;
      }
    }
    private float LocalCurrentFrame { get; set; }

    public bool IntendedRear { get; set; }

    public bool IsRear {
      get {
        return LocalCurrentFrame >= StreamFrameCount;
      }
    }

    public bool HasOpticalFlow { get; set; }

    private Renderer VideoRenderer { get; set; }

    public bool Interpolate {
      get {
        return interpolate;
      }
      set {
        if (interpolate == value)
          return;
        interpolate = value;
        SetShaderKeywords();
      }
    }

    private bool UseFlow {
      get {
        return useFlow;
      }
      set {
        if (useFlow == value)
          return;
        useFlow = value;
        SetShaderKeywords();
      }
    }

    /// <summary>
    /// Reports ready only once textures exist, shader parameters are set and a usable first frame
    /// has been shown.
    /// </summary>
    bool IVideoPlayer.Initialized {
      get {
        return initializedTextures && initializedParams && firstFrameRecieved;
      }
    }
    float IVideoPlayer.FrameRate {
      get {
        return 29.97f;
      }
    }
    float IVideoPlayer.PlaybackSpeed {
      get {
        return 1.0f;
      }
    }
    bool IVideoPlayer.IsPaused {
      get {
        return isPause;
      }
    }
    bool IVideoPlayer.IsSeeking {
      get {
        return false;
      }
    }
    
    Renderer IVideoPlayer.VideoRenderer {
      get {
        return VideoRenderer;
      }
    }

    public IFrameProvider FrameProvider { get; set; }

    /// <summary>
    /// Quality is the decoded frame height, or 0 while no provider is attached.
    /// </summary>
    public int CurrentQuality {
      get {
        if (FrameProvider == null)
          return 0;
        return FrameProvider.FrameSize.y;
      }
    }

    /// <summary>
    /// FrameProvider must be assigned before Start for the decode event to be subscribed; only an
    /// HLS provider gets that subscription. The plane goes on layer 9 and loses its collider, and
    /// its material uses the interpolation shader.
    /// </summary>
    private void Start() {
      GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
      go.name = "VideoMesh";
      go.layer = 9; // Backdrop
      GameObject.Destroy(go.GetComponent<MeshCollider>());
      VideoRenderer = go.GetComponent<MeshRenderer>();
      go.transform.parent = transform;
      VideoRenderer.material = new Material(Shader.Find("Sydenor/FrameInterpolation"));
      go.transform.localPosition = Vector3.one;
      FFmpegFrameProviderHLS ffmpegFrameProvider = FrameProvider as FFmpegFrameProviderHLS;
      if (ffmpegFrameProvider != null) ffmpegFrameProvider.OnFrameDecoded += FrameProviderFrameDecoded;
    }

    /// <summary>
    /// Both indices stay -1 until the first frame is accepted, and are set equal to that frame's
    /// index then.
    /// </summary>
    public int previousFrameIndex = -1;
    public int currentFrameIndex = -1;

    /// <summary>
    /// Until the first frame, returns early while the provider has no frame size or first frame, or
    /// while a positive target is set but the provider's index is still negative. A resolution
    /// change either reuses a stored texture pair or rebuilds it, and clears firstFrameRecieved so
    /// the frame is copied into both slots.
    /// </summary>
    private void FrameProviderFrameDecoded(int frameProviderIndex) {
      if (FrameProvider.FrameSize == Vector2.zero)
        return;

      if (!firstFrameRecieved) {
        if (!FrameProvider.FirstFrameRecieved)
          return;
        if (TargetFrame > 0 && FrameProvider.FrameIndex < 0) {
          return;
        }
      }

      if (!initializedTextures)
        InitializeTextures();

      if (frameProviderIndex != currentFrameIndex) {
        // A new frame is taken only when the target has left the window between the previous and
        // current index, so the pair being blended is kept while the target is still inside it.
        if (FrameProvider.TargetFrame >= currentFrameIndex || FrameProvider.TargetFrame < previousFrameIndex) {
          switchBuffer = !switchBuffer;
          if (FrameProvider.FrameSize != new Vector2Int(currentTexture.width, currentTexture.height)) {
            if (currentTextureByRes.ContainsKey(FrameProvider.FrameSize.y)) {
              currentTexture = currentTextureByRes[FrameProvider.FrameSize.y];
              previousTexture = previousTextureByRes[FrameProvider.FrameSize.y];
              switchBuffer = false;
              InitializeParams();
            } else {
              previousTexture = currentTexture = null;
              initializedTextures = initializedParams = false;
              InitializeTextures();
            }
            firstFrameRecieved = false;
          }
          Texture outputTexture = switchBuffer ? previousTexture : currentTexture;
          // The provider may return a different texture than the one passed in, so the returned
          // one replaces the buffer slot.
          outputTexture = FrameProvider.RenderByReference(outputTexture);
          FrameProvider.Render(outputTexture);
          // Some times the first frame we recieve is not valid and has green (or some other) color - check for this case
          if (!firstFrameRecieved && IsConstantColorTexture(outputTexture))
            return;
          if (switchBuffer)
            previousTexture = outputTexture;
          else
            currentTexture = outputTexture;
          previousFrameIndex = currentFrameIndex;
          currentFrameIndex = frameProviderIndex;

          if (!initializedParams)
            InitializeParams();
        }
      }
      if (!firstFrameRecieved) {
        // Copies the first frame into the other slot so both shader inputs show the same image
        // rather than an empty or stale texture.
        if (switchBuffer) {
          if (previousTexture as RenderTexture != null)
            Graphics.Blit(previousTexture, currentTexture as RenderTexture);
          else
            Graphics.CopyTexture(previousTexture, currentTexture);
        } else {
          if (currentTexture as RenderTexture != null)
            Graphics.Blit(currentTexture, previousTexture as RenderTexture);
          else
            Graphics.CopyTexture(currentTexture, previousTexture);
        }
        currentFrameIndex = frameProviderIndex;
        previousFrameIndex = frameProviderIndex;
        firstFrameRecieved = true;
      }
      // With consecutive frames and the target between them, the fractional target becomes the
      // position: previous 10, current 11, target 10.4 gives 10.4. Otherwise the position snaps to
      // the current index.
      if (currentFrameIndex == previousFrameIndex + 1 && FrameProvider.TargetFrame <= frameProviderIndex && FrameProvider.TargetFrame >= previousFrameIndex) {
        LocalCurrentFrame = FrameProvider.TargetFrame;
      } else
        LocalCurrentFrame = currentFrameIndex;
    }

    private UnityEngine.Vector3 GetVectFromColor(Color c) {
      return new Vector3(c.r, c.g, c.b);
    }

    /// <summary>
    /// Samples a 4x4 grid at multiples of a fifth of the size and compares each pixel with the one
    /// at (w/5, h/5). Any RGB distance above 5/255 means real content. A render texture is first
    /// read back into tmpTexture; a texture of any other kind counts as not constant.
    /// </summary>
    private bool IsConstantColorTexture(Texture t) {
      Texture2D texture2D;
      if (t as Texture2D != null)
        texture2D = t as Texture2D;
      else if (t as RenderTexture != null)
        texture2D = GetRTPixels(t as RenderTexture, t.width / 2 + 1, t.height / 2 + 1);
      else
        return false;
      int w = texture2D.width, h = texture2D.height;
      const float epsilon = 5f / 255f;
      Vector3 v0 = GetVectFromColor(texture2D.GetPixel(w / 5, h / 5));
      // Check only 16 pixels (i think it should be enough)
      for (int i = 1; i < 5; i++)
        for (int j = 1; j < 5; j++) {
          // FrameProvider returns a green frame when it's buffer is empty
          Vector3 v = GetVectFromColor(texture2D.GetPixel(i * (w / 5), j * (h / 5)));
          if (Vector3.Distance(v, v0) > epsilon) {
            return false;
          }
        }
      return true;
    }

    private Texture2D tmpTexture = null;

    /// <summary>
    /// Reads from the lower-left corner of rt while it is the active render texture, then restores
    /// the earlier active one. tmpTexture is reused unless it is smaller than the requested area.
    /// </summary>
    private Texture2D GetRTPixels(RenderTexture rt, int width, int height) {
      RenderTexture currentActiveRT = RenderTexture.active;
      RenderTexture.active = rt;
      if (tmpTexture != null) {
        if (tmpTexture.width < width || tmpTexture.height < height) {
          ReleaseTmpTexture();
        }
      }
      if (tmpTexture == null) {
        tmpTexture = new Texture2D(width, height);
      }
      tmpTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
      RenderTexture.active = currentActiveRT;
      return tmpTexture;
    }

    private bool firstFrameRecieved = false;

    private bool isPause = false;

    private void OnDestroy() {
      ReleaseTextures();
      ReleaseTmpTexture();
      ReleaseIntermediateTexture();
    }

    /// <summary>
    /// Releases the old pair first, so the dictionaries never keep a destroyed texture. Clamp stops
    /// edge pixels from wrapping around when the shader samples near the border.
    /// </summary>
    private void InitializeTextures() {
      ReleaseTextures();
      currentTexture = FrameProvider.CreateOutputTexture();
      previousTexture = FrameProvider.CreateOutputTexture();
      currentTextureByRes.Add(currentTexture.height, currentTexture);
      previousTextureByRes.Add(previousTexture.height, previousTexture);
      if (currentTexture != null)
        currentTexture.wrapMode = TextureWrapMode.Clamp;
      if (previousTexture != null)
        previousTexture.wrapMode = TextureWrapMode.Clamp;
      switchBuffer = false;
      initializedTextures = true;
    }

    /// <summary>
    /// A frame width within 10 pixels of one of five known widths selects the real picture size and
    /// displacement and turns on optical flow. For example, width 2530 is 2 from 2528, giving
    /// 1920x1080 with displacement 64. Any other width uses the frame size and no flow, and leaves
    /// displacement at its previous value.
    /// </summary>
    private void InitializeParams() {
      int w = FrameProvider.FrameSize.x;
      // HW accelerated HLS videos (*_6000k_com.mp4.m3u8) have alpha channel which is not used. And is set to green color
      // So actual width is multiplied by 4 / 3
      // SW accelerated HLS videos (*_6000k.mp4.m3u8) don't have alpha channel
      if (Math.Abs(w - 1688) < 10) {
        videoResolution = new Vector2Int(1280, 720);
        displacement = 40;
        HasOpticalFlow = true;
      } else if (Math.Abs(w - 2528) < 10) {
        videoResolution = new Vector2Int(1920, 1080);
        displacement = 64;
        HasOpticalFlow = true;
      } else if (Math.Abs(w - 3372) < 10) {
        videoResolution = new Vector2Int(2560, 1440);
        displacement = 128;
        HasOpticalFlow = true;
      }
      else if (Math.Abs(w - 1264) < 10) {
        videoResolution = new Vector2Int(960, 540);
        HasOpticalFlow = true;
        displacement = 32;
      }
      else if (Math.Abs(w - 844) < 10) {
        videoResolution = new Vector2Int(638, 360);
        displacement = 18;
        HasOpticalFlow = true;
      }

      else {
        videoResolution = FrameProvider.FrameSize;
        HasOpticalFlow = false;
      }

      textureResolution = FrameProvider.FrameSize;
      // Render-texture output trims the picture width: 1280 becomes 1274 and any other width loses
      // 3, so 1920 becomes 1917.
      if (currentTexture as RenderTexture != null) {
        if (videoResolution.x == 1280)
          videoResolution.x = 1274;
        else
          videoResolution.x -= 3; // HACK see above fist if condition
      }
      
      // Outside the editor, keywords are set only by the Interpolate and UseFlow setters.
      if (BuildConfig.GetInstance().IsEditor)
        SetShaderKeywords();
      VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(textureResolution.x, textureResolution.y));
      VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(videoResolution.x, videoResolution.y));
      VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
      VideoRenderer.material.SetInt(ShaderID.displacement, displacement);
      int flip = FrameProvider.NeedFlip ? 1 : 0;
      VideoRenderer.material.SetInt(ShaderID.flip, flip);


      initializedParams = true;
    }

    private System.TimeSpan lastResetTimestamp = System.TimeSpan.Zero;
    private void Update() {}

    /// <summary>
    /// Does nothing until textures and parameters exist, the provider needs no reset and a first
    /// frame is shown.
    /// </summary>
    private void LateUpdate() {
      if (!initializedTextures || !initializedParams)
        return;
      if (FrameProvider.NeedReset) {
        return;
      }
      if (!firstFrameRecieved)
        return;

      //interpolation...
      Interpolate = useFlow = HasOpticalFlow && currentFrameIndex == previousFrameIndex + 1;
      // Shift is the fraction of the way from the previous frame: position 10.4 with previous
      // index 10 gives 0.4. It is sent only while interpolating.
      float shift = Mathf.Clamp01(LocalCurrentFrame - previousFrameIndex);
      if (Interpolate) {
        VideoRenderer.material.SetFloat(ShaderID.shift, Mathf.Clamp01(shift));
      } else
        shift = -1f;
      // The newest frame always goes to _CurrentFrame, whichever slot switchBuffer says holds it.
      VideoRenderer.material.SetTexture(ShaderID.currentFrame, switchBuffer ? previousTexture : currentTexture);
      VideoRenderer.material.SetTexture(ShaderID.previousFrame, switchBuffer ? currentTexture : previousTexture);
    }

    private void SetShaderKeywords() {
      if (Interpolate)
        VideoRenderer.material.EnableKeyword(ShaderKeyword.interpolate);
      else
        VideoRenderer.material.DisableKeyword(ShaderKeyword.interpolate);
      // Flow is enabled only when the frame is padded, meaning the decoded texture size differs
      // from the real picture size.
      if (UseFlow && videoResolution != textureResolution)
        VideoRenderer.material.EnableKeyword(ShaderKeyword.useFlow);
      else
        VideoRenderer.material.DisableKeyword(ShaderKeyword.useFlow);
    }


    private string videoUrl;

    /// <summary>
    /// When a stream was already shown, the last frame is snapshotted before the textures are
    /// released. The position stays at the last frame index and all frame state is reset. The
    /// timestamp taken here throttles Restart.
    /// </summary>
    private void OpenVideo(string videoUrl, int streamFramesCount) {
      StreamFrameCount = streamFramesCount;

      if (initializedTextures || initializedParams) {
        PrepareIntermediateTexture();

        ReleaseTextures();
        LocalCurrentFrame = currentFrameIndex;
        currentFrameIndex = previousFrameIndex = -1;
        firstFrameRecieved = false;
        initializedTextures = initializedParams = false;
      }

      ApplyIntermediateTexture();

      this.videoUrl = videoUrl;
      lastResetTimestamp = Clock.Now;
      FrameProvider.OpenVideo(videoUrl);
    }


    Texture intermediateTexture = null;
    Vector2Int intermediateVideoResolution = Vector2Int.zero;
    Vector2Int intermediateTextureResolution = Vector2Int.zero;
    int intermediateDisplacement = 0;
    int intermediateNeedFlip = 0;

    private void PrepareIntermediateTexture() {
      if (switchBuffer)
        PrepareIntermediateTextureFrom(previousTexture);
      else
        PrepareIntermediateTextureFrom(currentTexture);
    }

    /// <summary>
    /// A null or constant-color frame is not kept, so a blank frame never replaces the previous
    /// snapshot. If the provider can't create a texture, one of the same kind and size is made. The
    /// shader parameters are captured with the frame so it renders the same way later.
    /// </summary>
    private void PrepareIntermediateTextureFrom(Texture lastTexture) {
      if (lastTexture == null)
        return;
      if (IsConstantColorTexture(lastTexture))
        return;

      if (intermediateTexture != null) {
        ReleaseIntermediateTexture();
      }
      intermediateTexture = FrameProvider.CreateOutputTexture();
      if (intermediateTexture == null) {
        if (lastTexture as RenderTexture != null) {
          intermediateTexture = new RenderTexture(lastTexture.width, lastTexture.height, 1);
        } else
          intermediateTexture = new Texture2D(lastTexture.width, lastTexture.height, TextureFormat.RGB24, false, false);
      }
      intermediateTexture.wrapMode = TextureWrapMode.Clamp;
      intermediateVideoResolution = videoResolution;
      intermediateTextureResolution = textureResolution;
      intermediateDisplacement = displacement;
      intermediateNeedFlip = FrameProvider.NeedFlip ? 1 : 0;
      if (lastTexture as RenderTexture != null)
        Graphics.Blit(lastTexture, intermediateTexture as RenderTexture);
      else
        Graphics.CopyTexture(lastTexture, intermediateTexture);
    }

    /// <summary>
    /// Binds the snapshot to both frame inputs with interpolation and flow off, so no blending
    /// happens while the new stream starts.
    /// </summary>
    private void ApplyIntermediateTexture() {
      if (intermediateTexture == null)
        return;
      VideoRenderer.material.SetTexture(ShaderID.currentFrame, intermediateTexture);
      VideoRenderer.material.SetTexture(ShaderID.previousFrame, intermediateTexture);
      VideoRenderer.material.SetVector(ShaderID.textureResolution, new Vector2(intermediateTextureResolution.x, intermediateTextureResolution.y));
      VideoRenderer.material.SetVector(ShaderID.videoResolution, new Vector2(intermediateVideoResolution.x, intermediateVideoResolution.y));
      VideoRenderer.material.SetVector(ShaderID.screenResolution, new Vector2(Screen.width, Screen.height));
      VideoRenderer.material.SetInt(ShaderID.displacement, intermediateDisplacement);
      VideoRenderer.material.SetInt(ShaderID.flip, intermediateNeedFlip);
      Interpolate = false;
      UseFlow = false;
    }

    private void ReleaseIntermediateTexture() {
      if (intermediateTexture != null) {
        GameObjectExtensions.Destroy(intermediateTexture, false);
        intermediateTexture = null;
      }
    }

    private void ReleaseTmpTexture() {
      if (tmpTexture != null) {
        GameObjectExtensions.Destroy(tmpTexture, false);
        tmpTexture = null;
      }
    }


    /// <summary>
    /// Destroys every stored texture in both dictionaries, not just the pair in use.
    /// </summary>
    private void ReleaseTextures() {
      foreach (var key in previousTextureByRes.Keys)
        GameObjectExtensions.Destroy(previousTextureByRes[key], false);
      foreach (var key in currentTextureByRes.Keys)
        GameObjectExtensions.Destroy(currentTextureByRes[key], false);
      previousTextureByRes.Clear();
      currentTextureByRes.Clear();
      currentTexture = previousTexture = null;
    }

    /// <summary>
    /// Reopens the same URL only if more than PlaybackResetIntervalInSec seconds have passed since
    /// the last open; otherwise the reset request is ignored this time.
    /// </summary>
    private void Restart() {
      if (Clock.Since(lastResetTimestamp).TotalSeconds <= PlaybackResetIntervalInSec)
        return;
      OpenVideo(videoUrl, StreamFrameCount);
    }



    private Texture currentTexture = null;
    private Texture previousTexture = null;
    private const int PlaybackResetIntervalInSec = 10;
    private const int InvalidFrameIndex = -1;




    /// <summary>
    /// Communicator methods
    /// </summary>

    void IVideoPlayer.UpdateCurrentFrame() {
      // Settings go to the provider before any frame checks, so quality and auto-quality changes
      // apply even while no frame is shown. Turning auto control off clears AutoQualityAllTime for
      // good. The gating below matches FrameProviderFrameDecoded so textures are created only for
      // a usable frame.
      FFmpegFrameProvider ffmpegFrameProvider = FrameProvider as FFmpegFrameProvider;
      if (ffmpegFrameProvider != null) {
        HWAccelerated = ffmpegFrameProvider.HWAccelerated;
      }
      FFmpegFrameProviderHLS ffmpegFrameProviderHLS = FrameProvider as FFmpegFrameProviderHLS;
      if (ffmpegFrameProviderHLS != null) {
        HWAccelerated = ffmpegFrameProviderHLS.HWAccelerated;
        ffmpegFrameProviderHLS.PreferedVideoQuality = PreferedVideoQuality;
        ffmpegFrameProviderHLS.AutoQualityControlEnabled = AutoQualityControlEnabled;
        if (!AutoQualityControlEnabled)
          AutoQualityAllTime = false;
        qualityGaMetrics.UpdateActualQuality(ffmpegFrameProviderHLS.FrameSize.y);
        ffmpegFrameProviderHLS.DoDecodeOnMainThread();
      }
      if (FrameProvider.NeedReset) {
        Restart();
        return;
      }
      if (FrameProvider.FrameSize == Vector2.zero)
        return;
      if (!firstFrameRecieved) {
        if (!FrameProvider.FirstFrameRecieved)
          return;
        if (TargetFrame > 0 && FrameProvider.FrameIndex < 0) {
          return;
        }
      }

      if (!initializedTextures)
        InitializeTextures();

      int frameIndex = FrameProvider.FrameIndex;

      //we cannot both get the FrameIndex and tell Unity to DecodeOnDemand...
      //Hence, we pass it here explicitly
      FrameProviderFrameDecoded(frameIndex);
    }

    /// <summary>
    /// Each new video restarts the quality-down count at zero.
    /// </summary>
    void IVideoPlayer.OpenVideo(string videoUrl, int streamFramesCount) {
      OpenVideo(videoUrl, streamFramesCount);
      QualityDownCounter = 0;
    }

    /// <summary>
    /// The pause flag is only reported back through IsPaused.
    /// </summary>
    void IVideoPlayer.Resume() {
      isPause = false;
    }

    void IVideoPlayer.Pause() {
      isPause = true;
    }

    /// <summary>
    /// The speed is passed on to the provider as a recommendation, while PlaybackSpeed still
    /// reports 1.0.
    /// </summary>
    bool IVideoPlayer.SetPlaybackSpeed(float playbackSpeed) {
      this.FrameProvider.RecommendedPlaybackSpeed = playbackSpeed;
      return true;
    }

    /// <summary>
    /// Seeking only moves the target, applying the rear offset through TargetFrame; force is
    /// ignored and the result is always true.
    /// </summary>
    bool IVideoPlayer.Seek(long frame, bool force) {
      this.TargetFrame = frame;
      return true;
    }

  }

}

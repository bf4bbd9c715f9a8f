namespace Torverex.Content.MediaLibrary
{
  using System;
  using System.IO;

  using log4net;



  using Contracts.Content;
  using Contracts.Internal.Content;
  using Microsoft.Win32;

  /// <summary>
  /// Class <c>VideoManager</c> is the access point to the Video subsystem.
  /// </summary>
  public partial class VideoManager : IDisposable
  {
    /* One of the critical moments in TORVEREX development was the introduction of support
     * for external encoding tools. Until that moment VideoManager returned what is now
     * called VideoEncoderInternal but ever since VideoEncoderExternal was added it
     * returns either of VideoEncoderInternal and VideoEncoderExternal. */
    public static int MinimalExternalToolVersion;

    #region
    private readonly string videoRootPath;
    #endregion

    private bool disposed = false;
    private EncodeVideosThread videoMainActor;
    private ILog logger;
    private bool warning = false;
    private bool smooth = false;

    /// <summary>
    /// Constructor
    /// </summary>
    public VideoManager(string libraryRootPath)
    {
      this.videoRootPath = libraryRootPath;
      this.videoMainActor = new EncodeVideosThread();
      this.videoMainActor.Start();
    }

    /// <summary>
    /// Dispose of all OS resources.
    /// </summary>
    public void Dispose()
    {
      if (!this.disposed)
      {
        // The flag is set first, so a repeated Dispose does nothing. After Dispose, StartEncode
        // has no actor to send to.
        this.disposed = true;
        this.videoMainActor.Dispose();
        this.videoMainActor = null;
      }
    }

    /// <summary>
    /// Gets the logger used for user notifications.
    /// </summary>
    public ILog Notify
    {
      get
      {
        // The logger is created on first use and then cached.
        return this.logger ?? (this.logger = LogManager.GetLogger("TORVEREX", "Notification Logger"));
      }
    }

    /// <summary>
    /// Gets and sets whether video shall be smoothened
    /// </summary>
    public bool SmoothenVideo
    {
      get
      {
        return this.smooth;
      }
      set
      {
        this.smooth = value;
      }
    }

    /// <summary>
    /// Creates an encoder that transcodes the given source file into the video library.
    /// </summary>
    public VideoEncoder CreateVideoEncoder(string name, string id, string sourceFilePath, string parentId, IEncodingParameters encodeParams)
    {
      // For example, id "42" gives videoRootPath\Torverex_42.mp4, so equal ids share one
      // destination file.
      string destPath = Path.Combine(this.videoRootPath, string.Format("Torverex_{0}.mp4", id));

      /* Use external encoding tool */
      string ffmpeg = OperatingSystem.IsWindows() ? Registry.GetValue(RegistryAddressSubtree, RegistryAddressFFmpeg, null) as string : null;
      // GetValue returns null when the subtree key itself is missing (and off Windows, where there
      // is no registry). That case is treated as 0 below.
      object dowarn = OperatingSystem.IsWindows() ? Registry.GetValue(RegistryAddressSubtree, RegistryAddressFFmpegWarn, 0) : null;
      int iMinVersion = dowarn != null ? (int)dowarn : 0;

      // When no tool path is set, or the file does not exist, the internal encoder is used and no
      // warning is logged.
      if (ffmpeg != null && File.Exists(ffmpeg))
      {
        // Values below this threshold, including the 0 used when the setting is absent, fall back
        // to the internal encoder. HaveSmoothenedOption is passed as a delegate, so a later change
        // to SmoothenVideo still reaches an encoder that was already created.
        if (iMinVersion >= 0x908)
          return new VideoEncoderExternal(this.videoRootPath, ffmpeg, parentId, name, sourceFilePath, id, destPath,
                                          encodeParams.Width, encodeParams.Height, encodeParams.BitRate, HaveSmoothenedOption);
        // The warning is logged at most once per VideoManager instance, and only when the tool
        // exists but the version check fails.
        if (!this.warning)
        {
          this.Notify.Warn("Based on legacy software");
          this.warning = true;
        }
      }

      /* Use internal encoding tool */
      return new VideoEncoderInternal(this.videoRootPath, parentId, name, sourceFilePath, id, destPath,
                                      encodeParams.Width, encodeParams.Height, encodeParams.BitRate);
    }

    /// <summary>
    /// Queues the given encoder for encoding.
    /// </summary>
    public void StartEncode(VideoEncoder videoEncoder)
    {
      /* pass the task on to the video main actor for synchronised handling */
      this.videoMainActor.InputChannel.Send(videoEncoder);
    }

    internal VideoDecoder CreateVideoDecoder(IMediaLibraryVideoItemInternal fileItem, bool smooth)
    {
      // A width or height of zero means the video is not transcoded yet. Callers must handle null.
      if (fileItem.EncodedWidth == 0 || fileItem.EncodedHeight == 0)
        return null; /* the video is not yet transcoded */

      VideoLibraryDecoderWrapper dw = VideoLibraryDecoderWrapper.CreateInstance(fileItem.DisplayName,
                                                                                fileItem.OriginalFilePath,
                                                                                fileItem.TranscodedFilePath,
                                                                                fileItem.EncodedWidth,
                                                                                fileItem.EncodedHeight,
                                                                                fileItem.Framerate,
                                                                                fileItem.Duration,
                                                                                smooth); 
      // A null result from CreateInstance is passed on as null.
      return dw == null ? null : new VideoDecoder(dw);
    }

    private bool HaveSmoothenedOption()
    {
      return this.SmoothenVideo;
    }
  }
}

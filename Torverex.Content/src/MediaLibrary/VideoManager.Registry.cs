namespace Torverex.Content.MediaLibrary
{
  /// <summary>
  /// Where the settings of the external encoding tool are kept.
  /// </summary>
  public partial class VideoManager
  {
    /// <summary>Registry key that holds the encoder settings.</summary>
    private const string RegistryAddressSubtree = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torverex\VideoEncoding";

    /// <summary>Value with the path of the external encoding tool (ffmpeg).</summary>
    private const string RegistryAddressFFmpeg = "FFmpegPath";

    /// <summary>Value with the version of the external encoding tool.</summary>
    private const string RegistryAddressFFmpegWarn = "FFmpegVersion";
  }
}

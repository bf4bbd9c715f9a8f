using System;
using System.ComponentModel;

namespace Torverex.Content.MediaLibrary.Importer
{
  internal class EncodeVideoImporter : IMediaImporter, System.IDisposable
  {
    private readonly MediaManager _mediaManager;
    private readonly VideoEncoder _videoEncoder;

    /// <summary>
    /// Constructor for the EncodeVideoImporter.
    /// </summary>
    public EncodeVideoImporter(MediaManager mediaManager, string name, Guid parentId, string sourcePathToMediaFile,
      Torverex.Contracts.Content.IEncodingParameters encodingParameters) : this(mediaManager, name, Guid.NewGuid(), parentId, sourcePathToMediaFile, encodingParameters)
    {
    }

    public EncodeVideoImporter(MediaManager mediaManager, string name, Guid mediaGuid, Guid parentId, string sourcePathToMediaFile,
      Torverex.Contracts.Content.IEncodingParameters encodingParameters)
    {
      if (mediaManager == null)
      {
        throw new ArgumentNullException(nameof(mediaManager));
      }

      _mediaManager = mediaManager;
      // The encoder is created here but does not run until StartImport queues it with the manager.
      _videoEncoder = mediaManager.CreateVideoEncoder(name, mediaGuid.ToString(), sourcePathToMediaFile, parentId.ToString(), encodingParameters);
      _videoEncoder.ProgressChanged += OnProgressChanged;
      _videoEncoder.VideoAsyncCompleted += OnImportCompleted;
    }

    /// <summary>
    /// Event that is raised to indicate import progress.
    /// </summary>
    public event ProgressChangedEventHandler ProgressChanged;

    /// <summary>
    /// Event that is raised when the import operation finishes.
    /// </summary>
    public event AsyncCompletedEventHandler ImportCompleted;
    
    public void Dispose()
    {
      // Handlers are detached before disposal so that late events from the encoder do not reach
      // listeners.
      _videoEncoder.ProgressChanged -= OnProgressChanged;
      _videoEncoder.VideoAsyncCompleted -= OnImportCompleted;
      _videoEncoder.Dispose();
    }

    /// <summary>
    /// Enqueues encoding task and starts encoding.
    /// </summary>
    public void StartImport()
    {
      // This only queues the encoder; completion is reported later through ImportCompleted, on
      // another thread.
      _mediaManager.StartEncode(_videoEncoder);
    }

    /// <summary>
    /// Stops encoding.
    /// </summary>
    public void StopImport()
    {
      _videoEncoder.StopEncode();
    }

    #region NotifyImportCompleted etc.

    private void OnImportCompleted(object sender, AsyncCompletedEventArgs e)
    {
      // transport method as it is called by the event (visual studio suppresses this warning)
      // ReSharper disable once UseNullPropagation
      if (ImportCompleted != null)
      {
        // The encoder's own sender is passed on instead of this importer.
        ImportCompleted(sender, e);
      }
    }

    private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // transport method as it is called by the event (visual studio suppresses this warning)
      // ReSharper disable once UseNullPropagation
      if (ProgressChanged != null)
      {
        ProgressChanged(sender, e);
      }
    } 

    #endregion
  }
}

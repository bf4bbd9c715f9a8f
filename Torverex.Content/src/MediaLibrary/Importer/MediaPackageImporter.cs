/*
 * Imports a zip media package into the media library. StartImport keeps entries whose extension
 * equals Constant.TranscodedImageExtension and that have both companion entries. For each one it
 * extracts the three files under the library root, reads the XML metadata, registers a new video
 * item, moves the files to that item's paths and makes a thumbnail. Zip extraction events drive
 * ProgressChanged, StopImport sets a flag that is checked between entries, and ImportCompleted
 * reports either the imported items or a ZipException. The open zip stays in a field until
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Content.Effects;
using log4net;
using Ionic.Zip;

namespace Torverex.Content.MediaLibrary.Importer
{
	internal sealed class MediaPackageImporter : IMediaImporter
	{
		/// <summary>
		/// May be null; every use is guarded.
		/// </summary>
		private readonly ILog _logger;
		private readonly MediaManager _mediaManager;
		private readonly Guid _configurationItemId;
		private readonly string _filename;
		private ZipFile _zipFile = null;
		/// <summary>
		/// Sum of uncompressed sizes of the selected main entries, used as the progress
		/// denominator.
		/// </summary>
		private long _importSize = 0;
		/// <summary>
		/// Bytes of fully extracted entries, increased in the after-extract event.
		/// </summary>
		private long _bytesTransferred = 0;
		/// <summary>
		/// Set by StopImport and read only at the top of each loop pass, so an entry already under
		/// way finishes.
		/// </summary>
		private bool _shouldStop = false;

		public MediaPackageImporter(ILog logger, MediaManager mediaLibrary, Guid configurationItemId, string packageFilePath)
		{
			if (mediaLibrary == null)
			{
				throw new ArgumentNullException(Resources.KS_GOzTJ);
			}

			if (packageFilePath == null)
			{
				throw new ArgumentNullException(Resources.KS_EuD_J);
			}

			if (!File.Exists(packageFilePath))
			{
				throw new ArgumentException(Resources.KS_UbDQx + packageFilePath + Resources.KS_i9kuF, Resources.KS_EuD_J);
			}

			_logger = logger;
			_mediaManager = mediaLibrary;
			_configurationItemId = configurationItemId;
			_filename = packageFilePath;
		}

		public event ProgressChangedEventHandler ProgressChanged;
		public event AsyncCompletedEventHandler ImportCompleted;

		/// <summary>
		/// Reports false instead of throwing when the zip library raises BadReadException or
		/// ZipException for the file.
		/// </summary>
		public static bool IsValidMediaPackage(string filePath)
		{
			try
			{
				return ZipFile.IsZipFile(filePath);
			}
			catch (BadReadException)
			{
				return false;
			}
			catch (ZipException)
			{
				return false;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_zipFile != null)
			{
				_zipFile.Dispose();
			}
		}

		#endregion

		#region IMediaImporter Members

		public void StartImport()
		{
			if (_logger != null)
			{
				_logger.Info(String.Format(Resources.ImportOfMediaPackageStarted, _filename));
			}

			// Open the zip file for reading
			_zipFile = ZipFile.Read(_filename);

			// Register for the extraction progress event, it gives us the update on the zip file extraction
			_zipFile.ExtractProgress += ZipFile_ExtractProgress;

			var zipEntries = _zipFile.Where(item => IsMediaPackageVideoItem(item)).Where(item => IsValidMediaPackageVideoItem(item)).ToArray();
			_importSize = zipEntries.Sum(item => item.UncompressedSize);
			_shouldStop = false;
			ICollection<IMediaLibraryItemInternal> importedItems = new List<IMediaLibraryItemInternal>(zipEntries.Length);

			foreach (ZipEntry zipEntry in zipEntries)
			{
				// Cancelling does not count as a failure. The loop ends, the library is still
				// saved, and ImportCompleted carries the items imported so far with Cancelled set
				// to false.
				if (_shouldStop)
				{
					if (_logger != null)
					{
						_logger.Info(Resources.MediaPackageImportCancelled);
					}

					break;
				}

				// Pull out the file information
				var onlyMediaItemFileName = Path.GetFileName(zipEntry.FileName);
				var incomingTranscodedMetaDataFilePath = zipEntry.FileName + Constant.TranscodedVideoExtension;
				var incomingTranscodedFilePath = zipEntry.FileName + Constant.TranscodedTransratedVideoExtension;

				if (_logger != null)
				{
					_logger.Info(String.Format(Resources.Importing0, onlyMediaItemFileName));
				}

				// The order matters: files must be extracted before the metadata is read and
				// hashed, and moved only once the item exists to supply the target paths.
				try
				{
					// Extract the media content from the zip file
					this.CopyMediaPackageContentToTargetDirectory(zipEntry, incomingTranscodedMetaDataFilePath, incomingTranscodedFilePath);

					// Deserialize the XML to find out created the present file for it
					var importedVideoInfo = this.DeserializeVideoInfoXmlFile(incomingTranscodedMetaDataFilePath);

					// Insert video information to the media library
					var importedMediaLibraryItem = this.RegisterImportedVideo(importedVideoInfo, zipEntry.FileName);

					// Update the transcoded path to point to the extracted video
					this.ReplacePreTranscodeContentWithTranscodedContent(importedMediaLibraryItem, zipEntry.FileName, incomingTranscodedMetaDataFilePath, incomingTranscodedFilePath);

					// Create a thumbnail based on a poster-frame
					this.CreateThumbnail(importedMediaLibraryItem);

					importedItems.Add(importedMediaLibraryItem);
				}
				catch (ZipException ex)
				{
					if (_logger != null)
					{
						_logger.Error(String.Format(Resources.ErrorImporting0, onlyMediaItemFileName), ex);
					}

					// Report the import as failed
					if (ImportCompleted != null)
					{
						ImportCompleted(this, new AsyncCompletedEventArgs(ex, false, null));
					}

					return;
				}
			}

			_mediaManager.SaveLibraryToXml();

			if (_logger != null)
			{
				_logger.Info(String.Format(Resources.ImportOfMediaPackageCompleted, _filename));
			}

			if (ImportCompleted != null)
			{
				ImportCompleted(this, new AsyncCompletedEventArgs(null, false, importedItems));
			}
		}

		public void StopImport()
		{
			_shouldStop = true;
		}

		#endregion

		/// <summary>
		/// Directories are skipped. The extension test is an ordinal, case-sensitive Equals, and
		/// Path.GetExtension includes the leading dot.
		/// </summary>
		private static bool IsMediaPackageVideoItem(ZipEntry zipEntry)
		{
			return !zipEntry.IsDirectory && Path.HasExtension(zipEntry.FileName) && Constant.TranscodedImageExtension.Equals(Path.GetExtension(zipEntry.FileName));
		}

		/// <summary>
		/// For an entry named clip plus that extension, the archive must also hold clip plus
		/// TranscodedTransratedVideoExtension and clip plus TranscodedVideoExtension.
		/// </summary>
		private bool IsValidMediaPackageVideoItem(ZipEntry zipEntry)
		{
			// Determines if there are possible video in package, though the video may still be corrupt.
			return _zipFile.ContainsEntry(zipEntry.FileName) && _zipFile.ContainsEntry(zipEntry.FileName + Constant.TranscodedTransratedVideoExtension) && _zipFile.ContainsEntry(zipEntry.FileName + Constant.TranscodedVideoExtension);
		}

		/// <summary>
		/// ThumbnailPath is already rooted, so Path.Combine returns it unchanged; the thumbnail is
		/// 64 by 48.
		/// </summary>
		private void CreateThumbnail(IMediaLibraryVideoItemInternal importedMediaLibraryItem)
		{
			// Making a video thumbnail
			Util.CreateVideoThumbnailFile(importedMediaLibraryItem, Path.Combine(_mediaManager.LibraryRootPath, importedMediaLibraryItem.ThumbnailPath), 64, 48);
		}

		/// <summary>
		/// Deletes the extracted metadata file, then moves the main and transrated files to the
		/// item's transcoded path and to that path plus the transrated suffix. An IOException at
		/// any step is swallowed, and the later steps are left undone.
		/// </summary>
		private void ReplacePreTranscodeContentWithTranscodedContent(IMediaLibraryVideoItemInternal importedMediaLibraryItem, string extractedFilePath, string extractedMetaFilePath, string extractedTranscodedFilePath)
		{
			try
			{
				File.Delete(Path.Combine(_mediaManager.LibraryRootPath, extractedMetaFilePath));

				File.Move(Path.Combine(_mediaManager.LibraryRootPath, extractedFilePath), importedMediaLibraryItem.TranscodedFilePath);
				File.Move(Path.Combine(_mediaManager.LibraryRootPath, extractedTranscodedFilePath), importedMediaLibraryItem.TranscodedFilePath + Constant.TranscodedTransratedVideoExtension);
			}
			catch (IOException)
			{
			}
		}


		/// <summary>
		/// Hashes the main file while it is still at its extracted location. It then builds a video
		/// item whose thumbnail and transcoded file names come from a fresh GUID, and attaches it
		/// under the configuration item, which FindById must find.
		/// </summary>
		private IMediaLibraryVideoItemInternal RegisterImportedVideo(ExternalVideoInfo importedVideoInfo, string extractedFilePath)
		{
			Guid videoId = Guid.NewGuid();
			string hash = ComputeHashOfFile(Path.Combine(_mediaManager.LibraryRootPath, extractedFilePath));

			IMediaLibraryVideoItemInternal videoItem = new MediaLibraryVideoItem
				{
					ItemType = MediaTopologyType.MediaLibraryItem,
					Category = MediaFileType.Video,
					DisplayName = Path.GetFileNameWithoutExtension(importedVideoInfo.OutputFilename),
					Id = videoId,
					Parent = _mediaManager.FindById(_configurationItemId),
					Children = new List<IMediaLibraryItemInternal>(),
					Width = importedVideoInfo.OriginalWidth,
					Height = importedVideoInfo.OriginalHeight,
					OriginalFilePath = importedVideoInfo.InputFilename,
					ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath, String.Format(Constant.ThumbnailFileNameFormat, videoId, Constant.ThumbnailExtension)),
					TranscodedFilePath = Path.Combine(_mediaManager.LibraryRootPath, String.Format(Constant.TranscodedVideoFileNameFormat, videoId, Constant.TranscodedImageExtension)),
					Hash = hash,
					EncodedWidth = importedVideoInfo.Width,
					EncodedHeight = importedVideoInfo.Height,
					Framerate = importedVideoInfo.Framerate,
					Duration = importedVideoInfo.Duration,
				};
			
			_mediaManager.FindById(_configurationItemId).AddChild(videoItem);

			return videoItem;
		}

		/// <summary>
		/// Returns the MD5 digest of the whole file as lower-case hex text.
		/// </summary>
		private static string ComputeHashOfFile(string filePath)
		{
			string hash = string.Empty;

			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(filePath))
				{
					// MD5's ComputeHash(stream) returns a 128bit integer.
					// BitConverter.ToString(ComputeHash(stream)) changes this int into a hex string, (upper case, separated by dashes).
					// And lastly, we replace '-' to keep useless characters out of the hash.
					hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace(Resources.KS_XG_SS, "").ToLowerInvariant();
				}
			}

			return hash;
		}

		/// <summary>
		/// The root becomes a full path ending in exactly one separator, so a sibling such as
		/// Library2 cannot pass a prefix test against Library. GetFullPath collapses .. segments,
		/// so an entry like ..\x.exe resolves outside the root and is rejected. The ZipException is
		/// caught by StartImport's handler.
		/// </summary>
		private void EnsureEntryWithinLibraryRoot(string entryName)
		{
			var rootPath = Path.GetFullPath(_mediaManager.LibraryRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var targetPath = Path.GetFullPath(Path.Combine(rootPath, entryName));
			if (!targetPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
			{
				throw new ZipException("Entry path is outside the library root: " + entryName);
			}
		}

		/// <summary>
		/// All three names are checked before anything is extracted, so one bad name writes
		/// nothing. The indexer lookups rely on the companions confirmed by
		/// IsValidMediaPackageVideoItem, and existing files are overwritten.
		/// </summary>
		private void CopyMediaPackageContentToTargetDirectory(ZipEntry zipEntry, string extractedMetaFilePath, string extractedTranscodedFilePath)
		{
			EnsureEntryWithinLibraryRoot(zipEntry.FileName);
			EnsureEntryWithinLibraryRoot(extractedTranscodedFilePath);
			EnsureEntryWithinLibraryRoot(extractedMetaFilePath);
			zipEntry.Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
			_zipFile[extractedTranscodedFilePath].Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
			_zipFile[extractedMetaFilePath].Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
		}

		private ExternalVideoInfo DeserializeVideoInfoXmlFile(string transcodedMetaDataFile)
		{
			ExternalVideoInfo transcodedVideoInfo;

			using (var stream = File.OpenRead(Path.Combine(_mediaManager.LibraryRootPath, transcodedMetaDataFile)))
			{
				var deserializer = new XmlSerializer(typeof(ExternalVideoInfo));

				var xmlReaderSettings = new XmlReaderSettings();
				// With CheckCharacters off, the reader accepts characters outside the XML
				// character range instead of throwing.
				xmlReaderSettings.CheckCharacters = false;

				using (var xmlReader = XmlReader.Create(stream, xmlReaderSettings))
				{
					transcodedVideoInfo = (ExternalVideoInfo)deserializer.Deserialize(xmlReader);
				}
			}
			return transcodedVideoInfo;
		}

		/// <summary>
		/// Reports cumulative progress. Before an entry it reports the bytes of finished entries,
		/// and while writing it adds the current entry's bytes so far: 40 MB done plus 10 MB
		/// written reports 50 MB. After an entry, its full size is added to the running total.
		/// </summary>
		private void ZipFile_ExtractProgress(object sender, ExtractProgressEventArgs e)
		{
			if (ProgressChanged != null)
			{
				switch (e.EventType)
				{
					case ZipProgressEventType.Extracting_BeforeExtractEntry:
						UpdateProgressBar(_importSize, _bytesTransferred);
						break;

					case ZipProgressEventType.Extracting_AfterExtractEntry:
						_bytesTransferred = _bytesTransferred + e.CurrentEntry.UncompressedSize;
						UpdateProgressBar(_importSize, _bytesTransferred);
						break;

					case ZipProgressEventType.Extracting_EntryBytesWritten:
						UpdateProgressBar(_importSize, _bytesTransferred + e.BytesTransferred);
						break;
				}
			}
		}

		private void UpdateProgressBar(long sizeOfFilesToExtract, long bytesTransferred)
		{
			if (ProgressChanged != null)
			{
				// Bytes over total, times 100, rounded by Convert.ToInt32; 30 of 120 bytes gives
				// 25.
				var args = new ProgressChangedEventArgs(Convert.ToInt32((bytesTransferred / (double)sizeOfFilesToExtract) * 100), null);
				ProgressChanged(this, args);
			}
		}
	}
}

/*
 * Imports a zip package of transcoded videos into the media library under one parent folder.
 * StartImport opens the archive and picks each ".h264" entry that has matching frame-info and
 * description entries. For each one it extracts the three files into the library root, reads the
 * description, creates a library video item, renames the files to the item's paths and renders a
 * thumbnail. Zip extraction progress becomes percentage ProgressChanged events, and
 * ImportCompleted reports either the imported items or a ZipException. StopImport takes effect
 * only between entries, and Dispose releases the archive that StartImport opened.
 */
namespace Torverex.Content.MediaLibrary.Importer
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Xml;
    using System.Xml.Serialization;

    using Torverex.Base.Utils;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Content.Properties;

    using Ionic.Zip;

    using log4net;

    #endregion

    internal class MediaItemPackageImporter : IMediaImporter
    {
        /// <summary>
        /// Optional: every use goes through the null-conditional operator, so a null logger only
        /// silences logging.
        /// </summary>
        private readonly ILog _logger;
        private readonly MediaManager _mediaManager;
        private readonly Guid _parentId;
        private readonly string _sourceFilePath;
        private const string VideoFileExtension = ".h264";
        private const string DescriptionFileExtension = ".desc.xml";

        private const string FrameInfoFileExtension = ".xml";

        private const string ThumbnailFileExtension = ".png";
        /// <summary>
        /// Kept open for the whole import because ExtractFiles looks up companion entries by name;
        /// released by Dispose.
        /// </summary>
        private ZipFile _zipFile;
        /// <summary>
        /// The sum of the selected video entries' sizes; it serves as the 100 percent mark for
        /// progress.
        /// </summary>
        private long _totalUncompressedBytes;
        private long _extractedBytes;
        /// <summary>
        /// Read before each entry, so cancellation never interrupts an entry that is already being
        /// imported.
        /// </summary>
        private bool _stopped;

        /// <summary>
        /// Fails early on a null manager or path and on a file that does not exist at construction
        /// time; the logger is not checked.
        /// </summary>
        public MediaItemPackageImporter(ILog logger, MediaManager mediaManager, Guid parentID, string sourceFilePath)
        {
            if (mediaManager == null)
            {
                throw new ArgumentNullException("mediaManager");
            }

            if (sourceFilePath == null)
            {
                throw new ArgumentNullException("sourceFilePath");
            }

            if (!File.Exists(sourceFilePath))
            {
                throw new ArgumentException("The file '" + sourceFilePath + "' does not exist.", "sourceFilePath");
            }

            _logger = logger;
            _mediaManager = mediaManager;
            _parentId = parentID;
            _sourceFilePath = sourceFilePath;
        }

        #region Public methods

        public event ProgressChangedEventHandler ProgressChanged;

        public event AsyncCompletedEventHandler ImportCompleted;

        /// <summary>
        /// The zip library's BadReadException and ZipException both count as "not a package";
        /// exceptions of other types still reach the caller.
        /// </summary>
        public static bool IsMediaPackage(string sourceFilePath)
        {
            try
            {
                return ZipFile.IsZipFile(sourceFilePath);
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

        public void Dispose()
        {
            if (_zipFile != null)
            {
                _zipFile.Dispose();
            }
        }

        public void StartImport()
        {
            _logger?.Info(string.Format(Resources.ImportOfMediaPackageStarted, _sourceFilePath));
            _zipFile = ZipFile.Read(_sourceFilePath);
            _zipFile.ExtractProgress += OnProgressChanged;

            // An entry qualifies only if it is a file whose extension is exactly ".h264"
            // (case-sensitive) and its companions exist under the full entry name plus a suffix.
            // For example, "clips/a.h264" needs "clips/a.h264.xml" and "clips/a.h264.desc.xml".
            var zipEntries =
                _zipFile.Where(file => !file.IsDirectory && Path.HasExtension(file.FileName) && VideoFileExtension.Equals(Path.GetExtension(file.FileName)))
                    .Where(file => _zipFile.ContainsEntry(file.FileName) && _zipFile.ContainsEntry(file.FileName + FrameInfoFileExtension) && _zipFile.ContainsEntry(file.FileName + DescriptionFileExtension))
                    .ToArray();

            _totalUncompressedBytes = zipEntries.Sum(entry => entry.UncompressedSize);

            // Cleared here, so a StopImport call made before this method runs has no effect.
            _stopped = false;
            ICollection<IMediaLibraryItemInternal> mediaItems = new List<IMediaLibraryItemInternal>(zipEntries.Length);

            foreach (ZipEntry zipEntry in zipEntries)
            {
                if (_stopped)
                {
                    _logger?.Info(Resources.MediaPackageImportCancelled);
                    break;
                }

                string fileName = Path.GetFileName(zipEntry.FileName);
                string descriptionFileName = zipEntry.FileName + DescriptionFileExtension;
                string frameInfoFileName = zipEntry.FileName + FrameInfoFileExtension;
                _logger?.Info(string.Format(Resources.Importing0, fileName));
                try
                {
                    // The order matters. The description must be on disk before it is parsed.
                    // AddItemToLibrary hashes the video under its entry name before
                    // UpdateFilenames moves it. The item's paths must exist before the files are
                    // renamed to them.
                    ExtractFiles(zipEntry, descriptionFileName, frameInfoFileName);

                    ExternalVideoInfo videoInfo = GetVideoInfo(descriptionFileName);

                    IMediaLibraryVideoItemInternal mediaItem = AddItemToLibrary(videoInfo, zipEntry.FileName);
                    UpdateFilenames(mediaItem, zipEntry.FileName, descriptionFileName, frameInfoFileName);

                    CreateThumbnailFile(mediaItem);

                    mediaItems.Add(mediaItem);
                }
                catch (ZipException zipException)
                {
                    _logger?.Error(string.Format(Resources.ErrorImporting0, fileName), zipException);
                    ImportCompleted?.Invoke(this, new AsyncCompletedEventArgs(zipException, false, null));
                    return;
                }
            }

            // Reached on completion and on cancellation alike, so a stopped import still saves and
            // reports the items imported so far, with Cancelled false.
            _mediaManager.SaveLibraryToXml();
            _logger?.Info(string.Format(Resources.ImportOfMediaPackageCompleted, _sourceFilePath));
            ImportCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, mediaItems));
        }

        private void CreateThumbnailFile(IMediaLibraryVideoItemInternal videoItem)
        {
            // ThumbnailPath is already rooted in the library folder, so Path.Combine returns it
            // unchanged; the thumbnail is 64 by 48.
            Util.CreateVideoThumbnailFile(videoItem, Path.Combine(_mediaManager.LibraryRootPath, videoItem.ThumbnailPath), 64, 48);
        }

        public void StopImport()
        {
            _stopped = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The description is deleted because it has already been parsed. The video moves to the
        /// item's transcoded path, and the frame info follows as that path plus ".xml". An
        /// IOException at any step, such as an existing target file, is swallowed and skips the
        /// remaining steps, while the item stays in the library.
        /// </summary>
        private void UpdateFilenames(IMediaLibraryVideoItemInternal mediaItem, string fileName, string descriptionFileName,
            string frameInfoFileName)
        {
            try
            {
                File.Delete(Path.Combine(_mediaManager.LibraryRootPath, descriptionFileName));
                File.Move(Path.Combine(_mediaManager.LibraryRootPath, fileName), mediaItem.TranscodedFilePath);
                File.Move(Path.Combine(_mediaManager.LibraryRootPath, frameInfoFileName),
                    mediaItem.TranscodedFilePath + FrameInfoFileExtension);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// A fresh Guid names both files in the library root, for example "Media_&lt;guid&gt;.h264"
        /// and "Thumbnail_&lt;guid&gt;.png"; the invariant culture keeps this naming independent of
        /// locale. Width and Height take the original size, while EncodedWidth and EncodedHeight
        /// take the transcoded size.
        /// </summary>
        private IMediaLibraryVideoItemInternal AddItemToLibrary(ExternalVideoInfo videoInfo, string fileName)
        {
            var currentMediaId = Guid.NewGuid();
            var hash = CalculateMD5Hash(Path.Combine(_mediaManager.LibraryRootPath, fileName));

            IMediaLibraryVideoItemInternal mediaItem =
                new MediaLibraryVideoItem
                {
                    ItemType = MediaTopologyType.File,
                    Category = MediaFileType.Video,
                    DisplayName = Path.GetFileNameWithoutExtension(videoInfo.OutputFilename),
                    Id = currentMediaId,
                    Parent = _mediaManager.FindById(_parentId),
                    Children = new List<IMediaLibraryItemInternal>(),
                    Width = videoInfo.OriginalWidth,
                    Height = videoInfo.OriginalHeight,
                    OriginalFilePath = videoInfo.InputFilename,
                    ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath,
                        string.Format(CultureInfo.InvariantCulture, "Thumbnail_{0}{1}", currentMediaId, ThumbnailFileExtension)),
                    TranscodedFilePath = Path.Combine(_mediaManager.LibraryRootPath,
                        string.Format(CultureInfo.InvariantCulture, "Media_{0}{1}", currentMediaId, VideoFileExtension)),
                    Hash = hash,
                    EncodedWidth = videoInfo.Width,
                    EncodedHeight = videoInfo.Height,
                    Framerate = videoInfo.Framerate,
                    Duration = videoInfo.Duration
                };

            _mediaManager.FindById(_parentId).AddChild(mediaItem);

            return mediaItem;
        }

        /// <summary>
        /// The 16-byte MD5 digest is written as 32 lowercase hex digits: BitConverter gives
        /// "0A-1B-…" and the dashes are then removed.
        /// </summary>
        private static string CalculateMD5Hash(string fileName)
        {
            var sb = string.Empty;

            using (var md5 = MD5.Create())
            using (var fileStream = File.OpenRead(fileName))
            {
                var checksum = md5.ComputeHash(fileStream);
                sb = BitConverter.ToString(checksum).Replace("-", string.Empty).ToLowerInvariant();
            }

            return sb;
        }

        /// <summary>
        /// All three target paths are checked before anything is written, so a bad companion name
        /// stops the entry without extracting the video. Existing files with the same names are
        /// overwritten.
        /// </summary>
        private void ExtractFiles(ZipEntry zipEntry, string descriptionFileName, string frameInfoFileName)
        {
            EnsureInsideLibraryRoot(zipEntry.FileName);
            EnsureInsideLibraryRoot(frameInfoFileName);
            EnsureInsideLibraryRoot(descriptionFileName);
            zipEntry.Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
            _zipFile[frameInfoFileName].Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
            _zipFile[descriptionFileName].Extract(_mediaManager.LibraryRootPath, ExtractExistingFileAction.OverwriteSilently);
        }

        /// <summary>
        /// The root gets exactly one trailing separator, so a sibling folder that shares its prefix
        /// does not pass. With root "C:\Lib", the entry "..\Lib2\a.h264" resolves to
        /// "C:\Lib2\a.h264", which does not start with "C:\Lib\" and is rejected. Rooted names are
        /// rejected outright.
        /// </summary>
        private void EnsureInsideLibraryRoot(string entryName)
        {
            string root = Path.GetFullPath(_mediaManager.LibraryRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            if (Path.IsPathRooted(entryName) || !target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ZipException("The entry '" + entryName + "' lies outside the library folder.");
            }
        }

        private ExternalVideoInfo GetVideoInfo(string descriptionFileName)
        {
            using (FileStream fileStream = File.OpenRead(Path.Combine(_mediaManager.LibraryRootPath, descriptionFileName)))
            {
                var serializer = new XmlSerializer(typeof(ExternalVideoInfo));
                // With CheckCharacters off, characters outside the XML character range are read
                // instead of failing the deserialization.
                using (XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings() { CheckCharacters = false }))
                {
                    return (ExternalVideoInfo)serializer.Deserialize(xmlReader);
                }
            }
        }

        /// <summary>
        /// Before an entry, the completed total is reported. While the entry is being written, its
        /// transferred bytes are added on top. After it finishes, its size is folded into
        /// _extractedBytes. With no subscriber, nothing is counted.
        /// </summary>
        private void OnProgressChanged(object sender, ExtractProgressEventArgs extractProgressEventArgs)
        {
            if (ProgressChanged != null)
            {
                switch (extractProgressEventArgs.EventType)
                {
                    case ZipProgressEventType.Extracting_BeforeExtractEntry:
                        FireProgressChangedEventArgs(_totalUncompressedBytes, _extractedBytes);
                        break;
                    case ZipProgressEventType.Extracting_AfterExtractEntry:
                        {
                            _extractedBytes += extractProgressEventArgs.CurrentEntry.UncompressedSize;
                            FireProgressChangedEventArgs(_totalUncompressedBytes, _extractedBytes);
                            break;
                        }
                    case ZipProgressEventType.Extracting_EntryBytesWritten:
                        {
                            FireProgressChangedEventArgs(_totalUncompressedBytes,
                                _extractedBytes + extractProgressEventArgs.BytesTransferred);
                            break;
                        }
                }
            }
        }

        private void FireProgressChangedEventArgs(long totalUncompressedBytes, long extractedBytes)
        {
            if (ProgressChanged != null)
            {
                // Convert.ToInt32 rounds to the nearest integer with ties to even: 25 of 200 bytes
                // gives 12.5, which is reported as 12.
                var args =
                    new ProgressChangedEventArgs(Convert.ToInt32((extractedBytes / (double)(totalUncompressedBytes) * 100)),
                        null);
                ProgressChanged(this, args);
            }
        }

        #endregion
    }
}

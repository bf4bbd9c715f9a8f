/*
 * Imports and exports media library items as zip packages. On export, the selected image and video
 * items and their ancestor chain are copied into a new tree. Read streams are opened for each
 * item's thumbnail, its transcoded file and, for videos, a metadata file, and the serialized tree
 * is added under Constants.MetaFile. The caller receives a map from entry name to stream. On
 * import, that metadata entry is parsed and parent links are repaired, then each top-level element
 * is walked depth-first: existing nodes are matched, or files are extracted into the library root
 * and new nodes are created, with each node's video encoding checked. The library is saved only
 * when every node succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Ionic.Zip;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// This class manages packaging of media, enabling import and export of media library items as packages.
    /// </summary>
    public class PackageManager
    {
        #region Data
        /// <summary>
        /// Created at the start of ImportFromFile and cleared after a successful import.
        /// RecreateMediaLibrary dereferences it, so that method can only run inside an import call.
        /// </summary>
        private CoreSVideoValidation _coreSVideoValidation = null;

        /// <summary>
        /// The media manager
        /// </summary>
        private readonly MediaManager _mediaManager;

        /// <summary>
        /// Indicates if in a CoreS only mode
        /// </summary>
        private readonly bool _isCoreS;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageManager" /> class.
        /// </summary>
        /// <param name="mediaManager">The media manager.</param>
        /// <param name="isCoreS">Indicates if in a CoreS only mode</param>
        /// <exception cref="System.ArgumentNullException">mediaManager</exception>
        public PackageManager(MediaManager mediaManager, bool isCoreS)
        {
            // A null manager is rejected here because every import and export path reads its
            // library or root path.
            if (mediaManager == null)
            {
                throw new ArgumentNullException(nameof(mediaManager));
            }
            _mediaManager = mediaManager;
            // This flag is handed to the CoreSVideoValidation that is created for each import.
            _isCoreS = isCoreS;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Imports media library items from file.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="isIncompatible">Incompatible content flag</param>
        /// <returns></returns>
        public bool ImportFromFile(ZipFile zipFile, out bool isIncompatible)
        {
            // Set first so the out value is defined on every early return; only
            // RecreateMediaLibrary can later set it to true.
            isIncompatible = false;
            // The lookup ignores case. A zip without the metadata entry is rejected before the
            // library or disk is touched.
            ZipEntry entry = FindEntry(zipFile, Constants.MetaFile);
            if (entry == null)
            {
                return false;
            }

            MediaLibraryXml library;
            // Any parse failure counts as an invalid package and returns false. No files have been
            // extracted at this point.
            try
            {
                using (var s = entry.OpenReader())
                {
                    library = MediaLibraryXml.FromXml(s);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // RecreateMediaLibraryHelper climbs Parent links to place a node. Clearing each
            // top-level element's Parent makes it resolve against the library's own elements, and
            // FixParentChildRelation is then applied to its subtree.
            foreach (IMediaLibraryItemInternal element in library.Elements)
            {
                element.Parent = null;
                MediaManager.FixParentChildRelation(element);
            }
            // A fresh validator is built for each import from the CoreS flag that was captured at
            // construction.
            _coreSVideoValidation = new CoreSVideoValidation(_isCoreS);
            foreach (IMediaLibraryItemInternal element in library.Elements)
            {
                // Stops at the first failing element. Nodes recreated before the failure stay in
                // the in-memory library, extracted files stay on disk, and SaveLibraryToXml is
                // skipped.
                if (!RecreateMediaLibrary(zipFile, element, out isIncompatible))
                {
                    return false;
                }
            }
            // Reached only when every top-level element and all of its descendants were recreated
            // and validated.
            _mediaManager.SaveLibraryToXml();
            _coreSVideoValidation = null;
            return true;
        }

        ///<summary>
        /// Exports the selected media library items to file.
        /// </summary>
        /// <param name="mediaItems">The media items.</param>
        /// <returns></returns>
        public Dictionary<string, Stream> ExportToFile(IEnumerable<IMediaLibraryImageItemInternal> mediaItems)
        {
            // A null sequence throws, whereas a null element inside it makes the method return
            // null.
            if (mediaItems == null)
            {
                throw new ArgumentNullException(nameof(mediaItems));
            }

            MediaLibraryXml library = new MediaLibraryXml();
            // Maps each source node (selected item or ancestor) to its copy, so ancestors shared
            // by several items are copied only once.
            Dictionary<IMediaLibraryItemInternal, IMediaLibraryItemInternal> srcDstMap = new Dictionary<IMediaLibraryItemInternal, IMediaLibraryItemInternal>();

            Dictionary<string, Stream> nameStreamMap = new Dictionary<string, Stream>();
            foreach (IMediaLibraryImageItemInternal mediaItem in mediaItems)
            {
                if (mediaItem == null)
                {
                    foreach (Stream s in nameStreamMap.Values)
                    {
                        s.Dispose();
                    }
                    return null;
                }
                // An item listed twice is copied once.
                if (!srcDstMap.ContainsKey(mediaItem))
                {
                    IMediaLibraryItemInternal mediaLibraryItemInternal = null;
                    // A Video item that is not a MediaLibraryVideoItem gets no copy here, and the
                    // null check below then aborts the export.
                    if (mediaItem.Category == MediaFileType.Video)
                    {
                        MediaLibraryVideoItem videoItem = mediaItem as MediaLibraryVideoItem;
                        if (videoItem != null)
                        {
                            mediaLibraryItemInternal = new MediaLibraryVideoItem
                            {
                                ItemType = MediaTopologyType.File,
                                Category = videoItem.Category,
                                DisplayName = videoItem.DisplayName,
                                Id = videoItem.Id,
                                Hash = videoItem.Hash,
                                Width = videoItem.Width,
                                Height = videoItem.Height,
                                OriginalFilePath = videoItem.OriginalFilePath,
                                ThumbnailPath = videoItem.ThumbnailPath,
                                TranscodedFilePath = videoItem.TranscodedFilePath,
                                EncodedWidth = videoItem.EncodedWidth,
                                EncodedHeight = videoItem.EncodedHeight,
                                Framerate = videoItem.Framerate,
                                Duration = videoItem.Duration
                            };
                        }
                    }
                    // Image copies carry only the common image fields and leave out the
                    // video-specific ones.
                    if (mediaItem.Category == MediaFileType.Image)
                    {
                        mediaLibraryItemInternal = new MediaLibraryImageItem
                        {
                            ItemType = MediaTopologyType.File,
                            Category = mediaItem.Category,
                            DisplayName = mediaItem.DisplayName,
                            Id = mediaItem.Id,
                            Hash = mediaItem.Hash,
                            Width = mediaItem.Width,
                            Height = mediaItem.Height,
                            OriginalFilePath = mediaItem.OriginalFilePath,
                            ThumbnailPath = mediaItem.ThumbnailPath,
                            TranscodedFilePath = mediaItem.TranscodedFilePath
                        };
                    }
                    // Items whose category is neither Video nor Image, and video items of another
                    // concrete type, make the whole export return null.
                    if (mediaLibraryItemInternal == null)
                    {
                        foreach (Stream s in nameStreamMap.Values)
                        {
                            s.Dispose();
                        }
                        return null;
                    }

                    srcDstMap.Add(mediaItem, mediaLibraryItemInternal);

                    // Walks from the item up to the top, copying each ancestor as a plain
                    // MediaLibraryItem with an empty child list and linking the current copy under
                    // it. Example: items A and B in folder F under root R. A produces A', F' and
                    // R'. B reuses F' and R', and the Contains check keeps F' from being added to
                    // R' a second time.
                    for (IMediaLibraryItemInternal parent = mediaItem.Parent; parent != null; parent = parent.Parent)
                    {
                        IMediaLibraryItemInternal copiedParent;
                        if (!srcDstMap.TryGetValue(parent, out copiedParent))
                        {
                            copiedParent = new MediaLibraryItem
                            {
                                ItemType = parent.ItemType,
                                Category = parent.Category,
                                DisplayName = parent.DisplayName,
                                Id = parent.Id,
                                Children = new List<IMediaLibraryItemInternal>()
                            };
                            srcDstMap.Add(parent, copiedParent);
                        }

                        if (!copiedParent.Children.Contains(mediaLibraryItemInternal))
                        {
                            copiedParent.AddChild(mediaLibraryItemInternal);
                        }

                        mediaLibraryItemInternal = copiedParent;
                    }
                }
            }

            // Only copies whose ItemType is Root become top-level elements. Copied ancestors keep
            // their source ItemType, so the tree is anchored at the copied root nodes.
            library.Elements = new List<IMediaLibraryItemInternal>(srcDstMap.Values.Where(e => e.ItemType == MediaTopologyType.Root));

            // Ancestor copies are plain MediaLibraryItem objects and are left out by this filter.
            // Video copies pass because they are also image items.
            foreach (IMediaLibraryImageItemInternal item in srcDstMap.Values.Where(e => e is IMediaLibraryImageItemInternal).Cast<IMediaLibraryImageItemInternal>())
            {
                FileInfo thumbnail = new FileInfo(item.ThumbnailPath);
                FileInfo image = new FileInfo(item.TranscodedFilePath);
                // If any selected item is missing its thumbnail or transcoded file, streams opened
                // for earlier items are disposed and the export returns null.
                if (!thumbnail.Exists || !image.Exists)
                {
                    foreach (Stream s in nameStreamMap.Values)
                    {
                        s.Dispose();
                    }
                    return null;
                }

                // Entries are keyed by bare file name, and an already present thumbnail name skips
                // adding both that item's thumbnail and its image stream.
                if (!nameStreamMap.ContainsKey(thumbnail.Name))
                {
                    nameStreamMap.Add(thumbnail.Name, thumbnail.OpenRead());
                    nameStreamMap.Add(image.Name, image.OpenRead());
                }
                if (item is IMediaLibraryVideoItemInternal)
                {
                    // The metadata file sits beside the transcoded file, with
                    // Constants.VideoMetadataFileExtension appended to the name. Its entry name,
                    // image.Name plus that extension, is what import looks up through
                    // TranscodedFilePath plus the extension.
                    FileInfo videoMetadata = new FileInfo(item.TranscodedFilePath + Constants.VideoMetadataFileExtension);
                    if (!videoMetadata.Exists)
                    {
                        foreach (Stream s in nameStreamMap.Values)
                        {
                            s.Dispose();
                        }
                        return null;
                    }

                    {
                        string key = image.Name + Constants.VideoMetadataFileExtension;
                        if (!nameStreamMap.ContainsKey(key))
                        {
                            nameStreamMap.Add(key, videoMetadata.OpenRead());
                        }
                    }
                }

                // Only the copies are rewritten, so the source items keep their real paths. The
                // metadata then refers to zip entry names, which import later combines with
                // LibraryRootPath.
                item.ThumbnailPath = thumbnail.Name;
                item.TranscodedFilePath = image.Name;
            }
            // The tree is serialized after the paths are rewritten, and the stream is rewound so
            // the consumer reads it from the start. The caller owns and must dispose every stream
            // in the returned map.
            MemoryStream memoryStream = new MemoryStream();
            library.SaveToXml(memoryStream);
            memoryStream.Seek(0, SeekOrigin.Begin);
            nameStreamMap.Add(Constants.MetaFile, memoryStream);

            return nameStreamMap;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Resolves the path against the library root, or the current directory when the root is
        /// empty, and accepts it only if the full path still starts with the root plus a separator.
        /// Example: with root C:\Lib, thumbs\a.png gives C:\Lib\thumbs\a.png and is accepted, while
        /// ..\x.png gives C:\x.png and is rejected. The trailing separator keeps C:\LibOther from
        /// matching C:\Lib. A rooted relativePath makes Path.Combine ignore the base, so it is
        /// judged by its own location. Null or empty input is rejected.
        /// </summary>
        private bool IsInsideLibraryRoot(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }
            string root = _mediaManager.LibraryRootPath;
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Linear, case-insensitive scan that returns the first matching entry, or null when none
        /// matches.
        /// </summary>
        private static ZipEntry FindEntry(ZipFile zipFileReader, string fileName)
        {
            for (int i = 0; i < zipFileReader.Count; i++)
            {
                ZipEntry entry = zipFileReader[i];
                if (string.Equals(entry.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// This method checks the import package.  If all files are valid and the library can be recreated, it returns true.  Otherwise, it restores to its original state before the import begins.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="mediaLibraryItem">The media library item.</param>
        /// <param name="isIncompatible">Set true if imported media not supported, false otherwise</param>
        /// <returns></returns>
        private bool RecreateMediaLibrary(ZipFile zipFile, IMediaLibraryItemInternal mediaLibraryItem, out bool isIncompatible)
        {
            // Depth-first: the node itself is recreated and validated, then each child in turn.
            // Non-video nodes reach IsEncodingValid as null through the as cast.
            isIncompatible = false;
            IMediaLibraryItemInternal libraryParent = RecreateMediaLibraryHelper(zipFile, mediaLibraryItem);
            if (libraryParent == null || !_coreSVideoValidation.IsEncodingValid(libraryParent as IMediaLibraryVideoItemInternal, out isIncompatible))
            {
                return false;
            }
            // A leaf item with a null child list counts as a success.
            if (mediaLibraryItem.Children == null)
            {
                return true;
            }

            foreach (IMediaLibraryItemInternal libraryItem in mediaLibraryItem.Children)
            {
                // The first failing child ends the walk, and its isIncompatible value is the one
                // the caller sees. Each call resets the flag at entry, so after a full success the
                // last call's value remains.
                if (!RecreateMediaLibrary(zipFile, libraryItem, out isIncompatible))
                {
                    return false;
                }
            }
            return true;
        }

        ///<summary>
        /// Recreates the media library helper, which is a recursive function inside the media library tree structure.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="mediaLibraryItem">The media library item.</param>
        /// <returns></returns>
        private IMediaLibraryItemInternal RecreateMediaLibraryHelper(ZipFile zipFile, IMediaLibraryItemInternal mediaLibraryItem)
        {
            // Ancestors are resolved first so the parent exists in the live library before this
            // node is looked up and attached. On later visits they are found again by Id rather
            // than recreated.
            IMediaLibraryItemInternal libraryParent = null;
            if (mediaLibraryItem.Parent != null)
            {
                libraryParent = RecreateMediaLibraryHelper(zipFile, mediaLibraryItem.Parent);
            }

            IEnumerable<IMediaLibraryItemInternal> libraryItems = libraryParent != null ? libraryParent.Children : _mediaManager.Library.Elements;
            // Matching is by Id among the siblings first and then by RepresentsSameNode. A match
            // is returned without extracting files, so nodes already in the library keep their
            // existing files.
            IMediaLibraryItemInternal result = libraryItems.FirstOrDefault(e => e.Id == mediaLibraryItem.Id);
            if (result != null)
            {
                return result;
            }

            foreach (IMediaLibraryItemInternal item in libraryItems)
            {
                if (item.RepresentsSameNode(mediaLibraryItem))
                {
                    return item;
                }
            }

            // Extract files
            IMediaLibraryImageItemInternal imageItem = mediaLibraryItem as IMediaLibraryImageItemInternal;
            if (imageItem != null)
            {
                // All three target paths are checked, including the metadata path for plain
                // images, before anything is written.
                if (!IsInsideLibraryRoot(imageItem.ThumbnailPath) ||
                    !IsInsideLibraryRoot(imageItem.TranscodedFilePath) ||
                    !IsInsideLibraryRoot(imageItem.TranscodedFilePath + Constants.VideoMetadataFileExtension))
                {
                    return null;
                }
                // Entries are looked up by the stored relative paths, which export writes as bare
                // file names.
                ZipEntry thumbnailEntry = FindEntry(zipFile, imageItem.ThumbnailPath);
                ZipEntry imageEntry = FindEntry(zipFile, imageItem.TranscodedFilePath);
                if (thumbnailEntry == null || imageEntry == null)
                {
                    return null;
                }
                // FileInfo.Create overwrites any existing file with the same name under the
                // library root.
                using (FileStream stream = new FileInfo(Path.Combine(_mediaManager.LibraryRootPath, imageItem.ThumbnailPath)).Create())
                {
                    thumbnailEntry.Extract(stream);
                }
                using (FileStream stream = new FileInfo(Path.Combine(_mediaManager.LibraryRootPath, imageItem.TranscodedFilePath)).Create())
                {
                    imageEntry.Extract(stream);
                }
                if (mediaLibraryItem is IMediaLibraryVideoItemInternal)
                {
                    // A video without its metadata entry fails here, after its thumbnail and
                    // transcoded file were already written.
                    ZipEntry videoMetadataEntry = FindEntry(zipFile, imageItem.TranscodedFilePath + Constants.VideoMetadataFileExtension);
                    if (videoMetadataEntry == null)
                    {
                        return null;
                    }
                    using (FileStream stream = new FileInfo(Path.Combine(_mediaManager.LibraryRootPath, imageItem.TranscodedFilePath + Constants.VideoMetadataFileExtension)).Create())
                    {
                        videoMetadataEntry.Extract(stream);
                    }
                }
            }

            // Create new item
            if (mediaLibraryItem.Category == MediaFileType.Video)
            {
                IMediaLibraryVideoItemInternal videoItem = mediaLibraryItem as IMediaLibraryVideoItemInternal;
                if (videoItem != null)
                {
                    // The stored paths become absolute under LibraryRootPath, matching where the
                    // files were just extracted.
                    result = new MediaLibraryVideoItem
                    {
                        ItemType = MediaTopologyType.File,
                        Category = videoItem.Category,
                        DisplayName = videoItem.DisplayName,
                        Id = videoItem.Id,
                        Children = new List<IMediaLibraryItemInternal>(),
                        Hash = videoItem.Hash,
                        Width = videoItem.Width,
                        Height = videoItem.Height,
                        OriginalFilePath = videoItem.OriginalFilePath,
                        ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath, videoItem.ThumbnailPath),
                        TranscodedFilePath =
                            Path.Combine(_mediaManager.LibraryRootPath, videoItem.TranscodedFilePath),
                        EncodedWidth = videoItem.EncodedWidth,
                        EncodedHeight = videoItem.EncodedHeight,
                        Framerate = videoItem.Framerate,
                        Duration = videoItem.Duration
                    };
                }
            }
            // An Image item that is not an image item by type leaves result null, and the method
            // then returns null.
            if (mediaLibraryItem.Category == MediaFileType.Image)
            {
                IMediaLibraryImageItemInternal image = mediaLibraryItem as IMediaLibraryImageItemInternal;
                if (image != null)
                {
                    result = new MediaLibraryImageItem
                    {
                        ItemType = MediaTopologyType.File,
                        Category = image.Category,
                        DisplayName = image.DisplayName,
                        Id = image.Id,
                        Children = new List<IMediaLibraryItemInternal>(),
                        Hash = image.Hash,
                        Width = image.Width,
                        Height = image.Height,
                        OriginalFilePath = image.OriginalFilePath,
                        ThumbnailPath = Path.Combine(_mediaManager.LibraryRootPath, image.ThumbnailPath),
                        TranscodedFilePath = Path.Combine(_mediaManager.LibraryRootPath, image.TranscodedFilePath)
                    };
                }
            }
            // Any non-File node, such as a folder or root, becomes a plain container, replacing
            // whatever was built above for it.
            if (mediaLibraryItem.ItemType != MediaTopologyType.File)
            {
                result = new MediaLibraryItem
                {
                    ItemType = mediaLibraryItem.ItemType,
                    Category = mediaLibraryItem.Category,
                    DisplayName = mediaLibraryItem.DisplayName,
                    Id = mediaLibraryItem.Id,
                    Children = new List<IMediaLibraryItemInternal>()
                };
            }

            // Finish up
            if (result != null)
            {
                // The new node is linked both ways: its Parent is set, and it is added either to
                // the library's top level or to the parent's children.
                result.Parent = libraryParent;

                if (libraryParent == null)
                {
                    _mediaManager.Library.AddElement(result);
                }
                else
                {
                    libraryParent.AddChild(result);
                }
                return result;
            }
            return null;
        }
        #endregion
    }
}

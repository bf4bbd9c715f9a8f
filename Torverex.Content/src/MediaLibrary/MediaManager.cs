using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using log4net;

using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Keeps the media library: the tree of folders, images and videos in
    /// <see cref="Library"/>, stored as XML in the library root folder together with the
    /// imported files and their thumbnails.
    /// </summary>
    public partial class MediaManager
    {
        #region Data

        /// <summary>Name of the library file in the library root folder.</summary>
        public const string LibraryFileName = "MediaLibrary.xml";

        /// <summary>Edge length of the box that thumbnails are fitted into.</summary>
        private const int ThumbnailWidth = 64;
        private const int ThumbnailHeight = 48;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MediaManager));

        private readonly string _libraryRootPath;
        private readonly object _libraryLock = new object();
        private MediaLibraryXml _library;

        #endregion

        #region Construction

        /// <summary>
        /// Opens the library in the given folder, creating the folder when it is missing; an
        /// existing library file is loaded, otherwise the library starts empty.
        /// </summary>
        public MediaManager(string libraryRootPath)
        {
            _libraryRootPath = libraryRootPath;
            Directory.CreateDirectory(libraryRootPath);
            LoadLibraryFromXml();
        }

        #endregion

        #region Events

        /// <summary>Raised after the library changed.</summary>
        public event EventHandler LibraryChanged;

        /// <summary>
        /// Raised before an item is removed, so that holders of the item can let it go.
        /// </summary>
        public event MediaLibraryItemRemovingEventHandler LibraryItemRemoving;

        #endregion

        #region Properties

        /// <summary>Gets the folder that holds the library file and the media files.</summary>
        public string LibraryRootPath
        {
            get { return _libraryRootPath; }
        }

        /// <summary>Gets the full path of the library file.</summary>
        public string LibraryFilePath
        {
            get { return Path.Combine(_libraryRootPath, LibraryFileName); }
        }

        /// <summary>Gets the library tree.</summary>
        public MediaLibraryXml Library
        {
            get { return _library; }
        }

        /// <summary>
        /// Gets whether the last load found a library file that could not be read; the library is
        /// then empty until <see cref="ResetLibrary"/> writes a new one.
        /// </summary>
        public bool LibraryLoadError { get; private set; }

        #endregion

        #region Library file

        /// <summary>
        /// Loads the library file; a missing or unreadable file gives an empty library.
        /// </summary>
        public void LoadLibraryFromXml()
        {
            lock (_libraryLock)
            {
                MediaLibraryXml library = null;
                LibraryLoadError = false;
                if (File.Exists(LibraryFilePath))
                {
                    try
                    {
                        library = MediaLibraryXml.FromXml(File.OpenRead(LibraryFilePath));
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Media library file could not be read, starting with an empty library", ex);
                        LibraryLoadError = true;
                    }
                }

                library = library ?? new MediaLibraryXml();
                foreach (IMediaLibraryItemInternal element in library.Elements)
                {
                    element.Parent = null;
                    FixParentChildRelation(element);
                }

                _library = library;
            }
        }

        /// <summary>
        /// Replaces the library with an empty one and writes it, overwriting an unreadable file.
        /// </summary>
        public void ResetLibrary()
        {
            lock (_libraryLock)
            {
                _library = new MediaLibraryXml();
                SaveLibraryToXml();
                LibraryLoadError = false;
            }

            FireLibraryChanged(this);
        }

        /// <summary>Writes the library file.</summary>
        public void SaveLibraryToXml()
        {
            lock (_libraryLock)
            {
                string temporaryPath = LibraryFilePath + ".tmp";
                using (FileStream stream = File.Create(temporaryPath))
                {
                    _library.SaveToXml(stream);
                }

                File.Move(temporaryPath, LibraryFilePath, true);
            }
        }

        /// <summary>
        /// Sets the Parent of every descendant of the element, which the XML file does not hold.
        /// </summary>
        public static void FixParentChildRelation(IMediaLibraryItemInternal element)
        {
            IEnumerable<IMediaLibraryItemInternal> children = element.Children;
            if (children == null)
            {
                return;
            }

            foreach (IMediaLibraryItemInternal child in children)
            {
                child.Parent = element;
                FixParentChildRelation(child);
            }
        }

        /// <summary>Raises <see cref="LibraryChanged"/>.</summary>
        public void FireLibraryChanged(object sender)
        {
            LibraryChanged?.Invoke(sender ?? this, EventArgs.Empty);
        }

        #endregion

        #region Queries

        /// <summary>Finds an item anywhere in the tree by its id; null when there is none.</summary>
        public IMediaLibraryItemInternal FindById(Guid id)
        {
            return Flatten(_library.Elements).FirstOrDefault(item => item.Id == id);
        }

        /// <summary>Gets every image and video item of the library.</summary>
        public List<IMediaLibraryImageItemInternal> GetMediaItems()
        {
            return GetMediaItems(_library);
        }

        /// <summary>Gets every image and video item of the given library.</summary>
        public static List<IMediaLibraryImageItemInternal> GetMediaItems(MediaLibraryXml library)
        {
            return Flatten(library.Elements).OfType<IMediaLibraryImageItemInternal>().ToList();
        }

        private static IEnumerable<IMediaLibraryItemInternal> Flatten(IEnumerable<IMediaLibraryItemInternal> items)
        {
            if (items == null)
            {
                yield break;
            }

            foreach (IMediaLibraryItemInternal item in items.ToList())
            {
                yield return item;
                foreach (IMediaLibraryItemInternal child in Flatten(item.Children))
                {
                    yield return child;
                }
            }
        }

        #endregion

        #region Changes

        /// <summary>
        /// Gets the folder for the given slash-separated path under the root of the category,
        /// creating the root and folders that are missing; returns the folder's id.
        /// </summary>
        public Guid CreatePath(string libraryPath, MediaFileType category)
        {
            lock (_libraryLock)
            {
                IMediaLibraryItemInternal parent = _library.Elements.FirstOrDefault(e => e.ItemType == MediaTopologyType.Root && e.Category == category);
                if (parent == null)
                {
                    parent = new MediaLibraryItem
                    {
                        Id = Guid.NewGuid(),
                        DisplayName = category.ToString(),
                        ItemType = MediaTopologyType.Root,
                        Category = category
                    };
                    _library.AddElement(parent);
                }

                string[] names = (libraryPath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in names)
                {
                    IMediaLibraryItemInternal folder = parent.Children.FirstOrDefault(c => c.ItemType == MediaTopologyType.Folder && c.DisplayName == name);
                    if (folder == null)
                    {
                        folder = new MediaLibraryItem
                        {
                            Id = Guid.NewGuid(),
                            DisplayName = name,
                            ItemType = MediaTopologyType.Folder,
                            Category = category,
                            Parent = parent
                        };
                        parent.AddChild(folder);
                    }

                    parent = folder;
                }

                return parent.Id;
            }
        }

        /// <summary>
        /// Imports a file into the library under the given parent, with a new id and the given
        /// display name, and saves the library. Images are copied into the library root
        /// (converted to PNG when their pixel format needs it) and get a thumbnail; other
        /// topology types become plain folders.
        /// </summary>
        /// <returns>The new item, or null when the parent does not exist or the file could not be imported.</returns>
        public IMediaLibraryItemInternal Add(object sender, string name, string path, Guid parentId, MediaTopologyType itemType, MediaFileType category)
        {
            Guid id = Guid.NewGuid();
            IMediaLibraryItemInternal parent = parentId == Guid.Empty ? null : FindById(parentId);
            if (parentId != Guid.Empty && parent == null)
            {
                return null;
            }

            IMediaLibraryItemInternal item;
            if (itemType == MediaTopologyType.File && category == MediaFileType.Image)
            {
                item = ImportImage(id, name, path);
                if (item == null)
                {
                    return null;
                }
            }
            else
            {
                item = new MediaLibraryItem
                {
                    Id = id,
                    DisplayName = name,
                    ItemType = itemType,
                    Category = category
                };
            }

            lock (_libraryLock)
            {
                item.Parent = parent;
                if (parent == null)
                {
                    _library.AddElement(item);
                }
                else
                {
                    parent.AddChild(item);
                }
            }

            SaveLibraryToXml();
            FireLibraryChanged(sender);
            return item;
        }

        private MediaLibraryImageItem ImportImage(Guid id, string name, string sourcePath)
        {
            try
            {
                string extension = Path.GetExtension(sourcePath);
                string target = Path.Combine(_libraryRootPath, id.ToString("N"));
                Util.CreateImageInMediaLibrary(sourcePath, target, ref extension);
                string transcoded = target + extension;
                string thumbnail = target + "_thumb.png";
                Util.CreateImageThumbnailFile(transcoded, thumbnail, ThumbnailWidth, ThumbnailHeight, true);
                var size = Util.GetImageDimension(transcoded);
                return new MediaLibraryImageItem
                {
                    Id = id,
                    DisplayName = name,
                    ItemType = MediaTopologyType.File,
                    Category = MediaFileType.Image,
                    OriginalFilePath = sourcePath,
                    TranscodedFilePath = transcoded,
                    ThumbnailPath = thumbnail,
                    Width = (int)size.Width,
                    Height = (int)size.Height,
                    Hash = Util.CreateMediaFileHash(transcoded)
                };
            }
            catch (Exception ex)
            {
                Log.Warn("Image could not be imported: " + sourcePath, ex);
                return null;
            }
        }

        /// <summary>
        /// Removes an item with its children: <see cref="LibraryItemRemoving"/> is raised for each
        /// of them first, then their files are deleted and the library is saved.
        /// </summary>
        /// <returns>False when no item has the id.</returns>
        public bool Remove(object sender, Guid id)
        {
            IMediaLibraryItemInternal item = FindById(id);
            if (item == null)
            {
                return false;
            }

            List<IMediaLibraryItemInternal> removed = new List<IMediaLibraryItemInternal> { item };
            removed.AddRange(Flatten(item.Children));
            foreach (IMediaLibraryItemInternal r in removed)
            {
                LibraryItemRemoving?.Invoke(sender, new MediaLibraryRemoveItemEventArgs(r));
            }

            lock (_libraryLock)
            {
                if (item.Parent == null)
                {
                    int index = _library.Elements.ToList().IndexOf(item);
                    if (index >= 0)
                    {
                        _library.RemoveElementAt(index);
                    }
                }
                else
                {
                    item.Parent.RemoveChild(item);
                }
            }

            foreach (IMediaLibraryImageItemInternal media in removed.OfType<IMediaLibraryImageItemInternal>())
            {
                DeleteLibraryFile(media.TranscodedFilePath);
                DeleteLibraryFile(media.ThumbnailPath);
            }

            SaveLibraryToXml();
            FireLibraryChanged(sender);
            return true;
        }

        /// <summary>
        /// Removes every image and video that is not among the used items.
        /// </summary>
        public void TidyUp(IEnumerable<IMediaLibraryItemInternal> usedMediaItems)
        {
            HashSet<Guid> used = new HashSet<Guid>((usedMediaItems ?? Enumerable.Empty<IMediaLibraryItemInternal>()).Where(u => u != null).Select(u => u.Id));
            foreach (IMediaLibraryImageItemInternal media in GetMediaItems())
            {
                if (!used.Contains(media.Id))
                {
                    Remove(this, media.Id);
                }
            }
        }

        /// <summary>Deletes a file only when it lies inside the library root.</summary>
        private void DeleteLibraryFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string fullPath = Path.GetFullPath(Path.Combine(_libraryRootPath, path));
            string root = Path.GetFullPath(_libraryRootPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (fullPath.StartsWith(root, StringComparison.Ordinal) && File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

using Torverex.Contracts;
using Torverex.Contracts.UserAccess;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Media library item used to create a tree of Media Library items.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(MediaLibraryVideoItem))]
    [XmlInclude(typeof(MediaLibraryImageItem))]
    public class MediaLibraryItem : IMediaLibraryItemInternal
    {
        /// <summary>
        /// Children share _childrenLock so the copying getter and the list itself use one lock.
        /// </summary>
        private SynchronizedCollection<MediaLibraryItem> _children;

        private readonly object _childrenLock = new object();

        public MediaLibraryItem()
        {
            _children = new SynchronizedCollection<MediaLibraryItem>(_childrenLock);
        }

        /// <summary>
        /// Gets or sets the name to display to the user.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the item
        /// </summary>
        [XmlElement("ID")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the type of this item
        /// </summary>
        public MediaTopologyType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the category of this item
        /// </summary>
        public MediaFileType Category { get; set; }

        /// <summary>
        /// Gets or sets the children associated with this item.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<IMediaLibraryItemInternal> Children
        {
            get
            {
                lock (_childrenLock)
                {
                    // Returns a copy taken under the lock, so callers can enumerate while others
                    // modify. Returns null after children were set to null.
                    return _children?.ToList();
                }
            }
            [param: AllowNull]
            set
            {
                // Every element must be a MediaLibraryItem, or Cast throws when the list is built.
                // Null leaves the item with no list, and the add, remove and count members then
                // throw.
                _children = value == null
                                ? null
                                : new SynchronizedCollection<MediaLibraryItem>(
                                      _childrenLock,
                                      value.Cast<MediaLibraryItem>());
            }
        }

        /// <summary>
        /// Gets or sets the children associated with this item.
        /// </summary>
        [XmlArrayItem("Child")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlArray("Children")]
        public SynchronizedCollection<MediaLibraryItem> ChildrenSerializable
        {
            // The XML serializer reads and fills this list directly. The setter copies into a new
            // list tied to this item's lock.
            get => _children;
            set
            {
                _children = value == null
                                ? null
                                : new SynchronizedCollection<MediaLibraryItem>(_childrenLock, value);
            }
        }

        /// <inheritdoc />
        IEnumerable<IMediaLibraryItem> IMediaLibraryItem.Children => Children.Cast<IMediaLibraryItem>();

        /// <inheritdoc />
        public int ChildrenCount => _children.Count;

        /// <summary>
        /// Gets or sets the parent of this item in the tree.
        /// </summary>
        [XmlIgnore]
        public IMediaLibraryItemInternal Parent { get; set; }

        IMediaLibraryItem IMediaLibraryItem.Parent => Parent;

        public void AddChild(IMediaLibraryItemInternal mediaLibraryItem)
        {
            if (!(mediaLibraryItem is MediaLibraryItem item))
            {
                // Only the concrete class can be stored, because the child list holds
                // MediaLibraryItem.
                throw new ArgumentException(
                    StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded,
                    nameof(mediaLibraryItem));
            }

            _children.Add(item);
        }

        /// <summary>
        /// Adds multiple children to this item in the tree.
        /// </summary>
        public void AddChildRange([AllowNull] IEnumerable<IMediaLibraryItemInternal> mediaLibraryItem)
        {
            if (mediaLibraryItem == null)
            {
                throw new ArgumentNullException(nameof(mediaLibraryItem));
            }

            // Items before an invalid one are already added when the exception is thrown.
            foreach (IMediaLibraryItemInternal item in mediaLibraryItem)
            {
                if (item is MediaLibraryItem mediaLibraryItemItem)
                {
                    _children.Add(mediaLibraryItemItem);
                }
                else
                {
                    throw new ArgumentException(
                        StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded,
                        nameof(mediaLibraryItem));
                }
            }
        }

        /// <summary>
        /// Removes all children from this item in the tree.
        /// </summary>
        public void ClearChildren()
        {
            _children.Clear();
        }

        public void RemoveChild(IMediaLibraryItemInternal mediaLibraryItem)
        {
            if (!(mediaLibraryItem is MediaLibraryItem item))
            {
                throw new ArgumentException(
                    StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded,
                    nameof(mediaLibraryItem));
            }

            _children.Remove(item);
        }

        /// <summary>
        /// Adds a child to this item in the tree at the specified index.
        /// </summary>
        /// <param name="index">Index of the child in the children list.</param>
        /// <param name="mediaLibraryItem">The media library item to add.</param>
        public void InsertChild(int index, IMediaLibraryItemInternal mediaLibraryItem)
        {
            if (!(mediaLibraryItem is MediaLibraryItem item))
            {
                throw new ArgumentException(
                    StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded,
                    nameof(mediaLibraryItem));
            }

            _children.Insert(index, item);
        }

        /// <summary>
        /// Removes the child at the specified index.
        /// </summary>
        /// <param name="index">Index of the child in the children list.</param>
        public void RemoveChildAt(int index)
        {
            _children.RemoveAt(index);
        }

        /// <inheritdoc />
        public bool Equals(IMediaLibraryItemInternal other)
        {
            // Compares identity and labels only; children and parent are ignored.
            return other != null
                && Equals(Id, other.Id)
                && string.Equals(DisplayName, other.DisplayName)
                && ItemType == other.ItemType
                && Category == other.Category;
        }

        /// <inheritdoc />
        public virtual bool RepresentsSameNode(IMediaLibraryItemInternal other)
        {
            // Matches by name, type and category, then walks up both parent chains. Ids are not
            // compared, so copies in different trees can match.
            if (!string.Equals(DisplayName, other.DisplayName)
                || ItemType != other.ItemType
                || Category != other.Category)
            {
                return false;
            }

            if (Parent == null && other.Parent == null)
            {
                return true;
            }

            // This is a root but the other item has a parent, so they are at different depths.
            if (Parent == null)
            {
                return false;
            }

            return other.Parent != null && Parent.RepresentsSameNode(other.Parent);
        }

        public bool Equals(IMediaLibraryItem other)
        {
            return other != null && Equals(Id, other.Id)
                                 && string.Equals(DisplayName, other.DisplayName)
                                 && ItemType == other.ItemType
                                 && Category == other.Category;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? StringResources.MediaLibraryItem_NoName : DisplayName;
        }
    }
}

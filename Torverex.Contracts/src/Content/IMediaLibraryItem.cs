using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torverex.Contracts.Content
{
    //The MediaLibraryItem class is based on the Composite Design Pattern (http://www.dofactory.com/Patterns/PatternComposite.aspx)
    public interface IMediaLibraryItem : IEquatable<IMediaLibraryItem>
    {
        /// <summary>
        /// Children and Parent link items into a tree; Root, Folder and File mark the node kind.
        /// </summary>
        IEnumerable<IMediaLibraryItem> Children { get; }
        int ChildrenCount { get; }
        IMediaLibraryItem Parent { get; }

        string DisplayName { get; }

        Guid Id { get; }

        MediaTopologyType ItemType { get; }
        MediaFileType Category { get; }
    }

    public enum MediaTopologyType
    {
        Root,
        Folder,
        File,
        /// <summary>
        /// Browsable(false) only hides Source from property grids; the value still exists.
        /// </summary>
        [Browsable(false)] Source,

        // Other names under which callers use the same values.
        [Browsable(false)] LeafNode = File,
        [Browsable(false)] MediaLibraryItem = File,
        [Browsable(false)] Container = Folder
    }

    public enum MediaFileType
    {
        Image,
        Video,
        LiveVideoStream,
        /// <summary>
        /// Image is 0, so a default MediaFileType means Image, not Unset.
        /// </summary>
        Unset,

        // Other names under which callers use the same values.
        [Browsable(false)] VideoFile = Video
    }
}

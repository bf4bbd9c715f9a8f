using System;
using System.Collections.Generic;
using Torverex.Contracts.Content;

namespace Torverex.Contracts.Internal.Content
{
    /// <summary>
    /// Interface describing a media tree item.
    /// </summary>
    public interface IMediaLibraryItemInternal : IMediaLibraryItem, IEquatable<IMediaLibraryItemInternal>
    {
        /// <summary>
        /// Gets or sets the child elements of this tree item.
        /// </summary>
        new IEnumerable<IMediaLibraryItemInternal> Children { get; set; }

        /// <summary>
        /// Gets the number of child elements.
        /// </summary>
        new int ChildrenCount { get; }

        /// <summary>
        /// Gets or sets the parent element  of this tree item.
        /// </summary>
        new IMediaLibraryItemInternal Parent { get; set; }

        /// <summary>
        /// Gets or sets the human-readable name of the media tree item.
        /// </summary>
        new string DisplayName { get; set; }


        /// <summary>
        /// Gets or sets the unique (unchangeable, never re-used) id of the media tree item.
        /// </summary>
        new Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the type of this media tree item.
        /// </summary>
        new MediaTopologyType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the category of this media tree item.
        /// </summary>
        new MediaFileType Category { get; set; }

        /// <summary>
        /// Adds a child element to this tree item.
        /// </summary>
        /// <param name="mediaLibraryItem">the child to add</param>
        void AddChild(IMediaLibraryItemInternal mediaLibraryItem);

        /// <summary>
        /// Adds the range of elements to this tree item.
        /// </summary>
        /// <param name="mediaLibraryItem">the enumeration of children to add</param>
        void AddChildRange(IEnumerable<IMediaLibraryItemInternal> mediaLibraryItem);

        /// <summary>
        /// Clears all children of this tree item and prepares this item for <see cref="AddChild(IMediaLibraryItemInternal)"/>.
        /// </summary>
        void ClearChildren();

        /// <summary>
        /// Removes a child element from this tree item.
        /// </summary>
        /// <param name="mediaLibraryItem">the child to remove</param>
        void RemoveChild(IMediaLibraryItemInternal mediaLibraryItem);

        /// <summary>
        /// Inserts a child element at the given index in this tree item.
        /// </summary>
        /// <param name="index">the index at which the new element should be added</param>
        /// <param name="mediaLibraryItem">the child to add</param>
        void InsertChild(int index, IMediaLibraryItemInternal mediaLibraryItem);

        /// <summary>
        /// Removes the child element at the given index from this tree item.
        /// </summary>
        /// <param name="index">the index of the element to remove</param>
        void RemoveChildAt(int index);

        /// <summary>
        /// Checks whether both <see cref="IMediaLibraryItemInternal"/>instances represent the same element
        /// (i.e. have the same <see cref="IMediaLibraryItemInternal.Id"/> and element type).
        /// </summary>
        /// <param name="other">the other instance to compare with</param>
        /// <returns>true if both instances are considered equal</returns>
        bool RepresentsSameNode(IMediaLibraryItemInternal other);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.UserAccess;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Root of the media library used for XML serialization.
    /// </summary>
    [Serializable]
    [XmlRoot("MediaLibrary")]
    public class MediaLibraryXml
    {
        private System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

        private SynchronizedCollection<MediaLibraryItem> _elements = new SynchronizedCollection<MediaLibraryItem>();

        public MediaLibraryXml()
        {
        }

        /// <summary>
        /// Gets or sets the top-level elements of the library.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<IMediaLibraryItemInternal> Elements
        {
            // Returns the live list, not a copy, unlike MediaLibraryItem.Children.
            get
            {
                return _elements;
            }
            set
            {
                // Uses its own new lock object rather than _lock. Non-MediaLibraryItem elements
                // make Cast throw.
                _elements = value == null
                                ? null
                                : new SynchronizedCollection<MediaLibraryItem>(new object(), value.Cast<MediaLibraryItem>());
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlArrayItem("Element")]
        [XmlArray("Elements")]
        public SynchronizedCollection<MediaLibraryItem> ElementsSerializeable
        {
            get
            {
                return _elements;
            }
            set
            {
                // Stores the list as given by the serializer, without copying.
                _elements = value;
            }
        }

        /// <summary>
        /// Deserialize the Xml in xmlStream
        /// </summary>
        /// <param name="xmlStream">Stream to be deserialized into MediaLibraryXml</param>
        /// <returns>A MediaLibraryXml version of the Xml.</returns>
        public static MediaLibraryXml FromXml(Stream xmlStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MediaLibraryXml));
            Stream xmlStream2 = xmlStream;
            // CheckCharacters is off so characters that are invalid in XML do not stop the load.
            // CloseInput closes the caller's stream when reading ends.
            XmlReaderSettings settings = new XmlReaderSettings
                                         {
                                             CheckCharacters = false,
                                             CloseInput = true
                                         };
            using (XmlReader xr = XmlReader.Create(xmlStream2, settings))
            {
                return (MediaLibraryXml)serializer.Deserialize(xr);
            }
        }

        public void AddElement(IMediaLibraryItemInternal mediaLibraryItem)
        {
            if (!(mediaLibraryItem is MediaLibraryItem item))
            {
                throw new ArgumentException(StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded, nameof(mediaLibraryItem));
            }
            _elements.Add(item);
        }

        /// <summary>
        /// Adds an element at the specified index.
        /// </summary>
        /// <param name="index">Index of the element in the elements list.</param>
        /// <param name="mediaLibraryItem">The media library item to add.</param>
        public void InsertElement(int index, IMediaLibraryItemInternal mediaLibraryItem)
        {
            if (!(mediaLibraryItem is MediaLibraryItem item))
            {
                throw new ArgumentException(StringResources.MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded, nameof(mediaLibraryItem));
            }
            _elements.Insert(index, item);
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">Index of the element in the elements list.</param>
        public void RemoveElementAt(int index)
        {
            _elements.RemoveAt(index);
        }

        public void SaveToXml(Stream xmlStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MediaLibraryXml));
            // Writes to the caller's stream and leaves it open.
            serializer.Serialize(xmlStream, this);
        }
    }
}

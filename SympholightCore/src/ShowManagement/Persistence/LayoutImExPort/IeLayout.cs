/*
 * Describes the layout: its Guid, dimension count and grid cell settings as XML attributes, plus
 * child collections for item types and background items. The constructor creates both collections
 * already parented to the layout. OnDeserialized restores those links after loading, and the Add
 * methods forward into the collections.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("Layout")]
    public class IeLayout : IIeItem, IDisposable
    {
        /// <summary>
        /// Defaults to two dimensions with a custom grid of 100 by 100.
        /// </summary>
        public IeLayout() : this(null, string.Empty, Guid.Empty, 
                 2, true, 100d, 100d) { }

        public IeLayout(IIeItem parent, string name, Guid id, int dimensions, bool useCustomGridCellSize,
            double gridCellSizeX, double gridCellSizeY)
        {
            Parent = parent;
            Name = name;
            Id = id;
            Dimensions = dimensions;
            UseCustomGridCellSize = useCustomGridCellSize;
            GridCellSizeX = gridCellSizeX;
            GridCellSizeY = gridCellSizeY;
            LayoutItemTypes = new IeLayoutItemTypes
                              {
                                      Parent = this
                              };
            BackgroundItems = new IeBackgroundItems
                              {
                                      Parent = this
                              };
        }

        /// <summary>
        /// Disposes the background items before the item types, skipping null collections.
        /// </summary>
        public void Dispose()
        {
            BackgroundItems?.Dispose();
            LayoutItemTypes?.Dispose();
            Parent = null;
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public int Dimensions { get; set; }

        [XmlAttribute]
        public bool UseCustomGridCellSize { get; set; }

        [XmlAttribute]
        public double GridCellSizeX { get; set; }

        [XmlAttribute]
        public double GridCellSizeY { get; set; }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlArray("LayoutItemTypes")]
        public IeLayoutItemTypes LayoutItemTypes { get; set; }

        [XmlArray("BackgroundItems")]
        public IeBackgroundItems BackgroundItems { get; set; }

        /// <summary>
        /// Throws a NullReferenceException if either collection is null.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            LayoutItemTypes.OnDeserialized(this);
            BackgroundItems.OnDeserialized(this);
        }

        /// <summary>
        /// Copies only the attributes; the copy gets its own empty collections from the
        /// constructor.
        /// </summary>
        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayout(parent, Name, Id, Dimensions, UseCustomGridCellSize, GridCellSizeX, GridCellSizeY);
        }

        /// <summary>
        /// If LayoutItemTypes is null, the item is dropped without an error; the other two Add
        /// methods behave the same way.
        /// </summary>
        public void AddLayoutItem(IeLayoutItem layoutItem)
        {
            LayoutItemTypes?.AddLayoutItem(layoutItem);
        }

        public void AddLayoutGroup(IeLayoutGroup layoutGroup)
        {
            LayoutItemTypes?.AddLayoutGroup(layoutGroup);
        }

        public void AddBackgroundItem(IeBackgroundItem backgroundItem)
        {
            BackgroundItems?.Add(backgroundItem);
        }
    }
}

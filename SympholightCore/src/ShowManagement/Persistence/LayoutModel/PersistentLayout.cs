using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Torverex.Devices.Arrangement;

namespace SympholightCore.ShowManagement.Persistence.LayoutModel
{
    /// <summary>
    /// One stored layout: its settings as attributes, its fixture items, groups, images and labels
    /// as lists. Group membership is stored per item (see <see cref="PersistentLayoutItem.GroupMembership"/>).
    /// </summary>
    [Serializable]
    public sealed class PersistentLayout
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public Guid ID;
        [XmlAttribute]
        public int Dimensions;
        [XmlAttribute]
        public bool UseCustomGridCellSize;
        [XmlAttribute]
        public double GridCellSizeX;
        [XmlAttribute]
        public double GridCellSizeY;
        [XmlAttribute]
        public LayoutRootLayers IsVisible;
        [XmlAttribute]
        public LayoutRootLayers IsLocked;

        [XmlArray]
        [XmlArrayItem("Item")]
        public List<PersistentLayoutItem> Items;

        [XmlArray]
        [XmlArrayItem("Group")]
        public List<PersistentLayoutGroup> Groups;

        [XmlArray]
        [XmlArrayItem("Image")]
        public List<PersistentImage> Images;

        [XmlArray]
        [XmlArrayItem("Label")]
        public List<PersistentLabel> Labels;

        /// <summary>
        /// Holds attributes the serializer does not recognise, so they are written back unchanged.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] PreviousAttributes;
    }

    /// <summary>
    /// One stored group of a layout; which items belong to it is stored with the items.
    /// </summary>
    [Serializable]
    public sealed class PersistentLayoutGroup
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public Guid ID;
        [XmlAttribute]
        public string FunctionClass;
        [XmlAttribute]
        public bool IsWildcardGroup;
        [XmlAttribute]
        public bool IsVisible;
        [XmlAttribute]
        public bool IsLocked;
        [XmlAttribute]
        public bool IsEffectFrameAutoSize;
        [XmlAttribute]
        public double EffectFramePosX;
        [XmlAttribute]
        public double EffectFramePosY;
        [XmlAttribute]
        public double EffectFramePosZ;
        [XmlAttribute]
        public double EffectFrameSizeX;
        [XmlAttribute]
        public double EffectFrameSizeY;
        [XmlAttribute]
        public double EffectFrameSizeZ;
        [XmlAttribute]
        public double EffectFrameRotX;
        [XmlAttribute]
        public double EffectFrameRotY;
        [XmlAttribute]
        public double EffectFrameRotZ;

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] PreviousAttributes;
    }

    /// <summary>
    /// An image placed in a layout; the image itself is stored as its source text.
    /// </summary>
    [Serializable]
    public sealed class PersistentImage : IPersistentLayoutElement
    {
        [XmlAttribute]
        public Guid Id;
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public double PosX;
        [XmlAttribute]
        public double PosY;
        [XmlAttribute]
        public double PosZ;
        [XmlAttribute]
        public double Width;
        [XmlAttribute]
        public double Height;
        [XmlAttribute]
        public double Pan;
        [XmlAttribute]
        public double Tilt;
        [XmlAttribute]
        public double Roll;
        [XmlAttribute]
        public string Comment;
        [XmlElement]
        public string ImageData;
        [XmlAttribute]
        public bool Preview;
        [XmlAttribute]
        public bool Locked;
    }

    /// <summary>
    /// A text label placed in a layout. Colours are HTML strings; font stretch, style, weight and
    /// alignments are the text of their values.
    /// </summary>
    [Serializable]
    public sealed class PersistentLabel : IPersistentLayoutElement
    {
        [XmlAttribute]
        public Guid Id;
        [XmlAttribute]
        public double PosX;
        [XmlAttribute]
        public double PosY;
        [XmlAttribute]
        public double PosZ;
        [XmlAttribute]
        public double Width;
        [XmlAttribute]
        public double Height;
        [XmlAttribute]
        public double Pan;
        [XmlAttribute]
        public double Tilt;
        [XmlAttribute]
        public double Roll;
        [XmlAttribute]
        public string Text;
        [XmlAttribute]
        public string Comment;
        [XmlAttribute]
        public string BackgroundColor;
        [XmlAttribute]
        public string ForegroundColor;
        [XmlAttribute]
        public string Font;
        [XmlAttribute]
        public double FontSize;
        [XmlAttribute]
        public string FontStretch;
        [XmlAttribute]
        public string FontStyle;
        [XmlAttribute]
        public string FontWeight;
        [XmlAttribute]
        public string HorizontalAlignment;
        [XmlAttribute]
        public string VerticalAlignment;
        [XmlAttribute]
        public bool Preview;
        [XmlAttribute]
        public bool Locked;
    }
}

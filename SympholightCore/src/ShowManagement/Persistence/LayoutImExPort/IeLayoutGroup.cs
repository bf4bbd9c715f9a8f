/*
 * Describes a layout group serialized as the XML type LayoutGroup. Its attributes are the name,
 * the Guid, whether the effect frame is sized automatically, and the effect frame's position, size
 * and rotation on each axis. Its linked items are written as a nested array. ItemFamily is not
 * written to XML; after loading, OnDeserialized takes it from the parent IeLayoutGroups.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
	[Serializable]
	[XmlType("LayoutGroup")]
	public class IeLayoutGroup : IIeItem,
		IDisposable
	{
		/// <summary>
		/// Public field excluded from XML; ShallowCopy does not carry it over.
		/// </summary>
		[XmlIgnore]
		public string OriginName;
		/// <summary>
		/// Default for XmlSerializer: family None, auto size off and every effect frame value 0.
		/// </summary>
		public IeLayoutGroup() : this(null, string.Empty, Guid.Empty, LayoutItemFamily.None,
			false, 0, 0, 0, 0, 0, 0, 0, 0, 0)
		{
		}

		public IeLayoutGroup(IIeItem parent, string name, Guid id, LayoutItemFamily itemFamily, bool isEffectFrameAutoSize,
                             double effectFramePosX, double effectFramePosY, double effectFramePosZ, double effectFrameSizeX, double effectFrameSizeY, double effectFrameSizeZ, double effectFrameRotX,              double effectFrameRotY, double effectFrameRotZ)
		{
			Parent = parent;
			Name = name;
			Id = id;
			ItemFamily = itemFamily;
			// The linked item list is created here with this group as owner and the family
			// argument, so every group starts with an empty list.
			LinkedLayoutItems = new IeLinkedLayoutItems(this, itemFamily);
            IsEffectFrameAutoSize = isEffectFrameAutoSize;
            EffectFramePosX = effectFramePosX;
            EffectFramePosY = effectFramePosY;
            EffectFramePosZ = effectFramePosZ;
            EffectFrameSizeX = effectFrameSizeX;
            EffectFrameSizeY = effectFrameSizeY;
            EffectFrameSizeZ = effectFrameSizeZ;
            EffectFrameRotX = effectFrameRotX;
            EffectFrameRotY = effectFrameRotY;
            EffectFrameRotZ = effectFrameRotZ;
		}

		public void Dispose()
		{
            LinkedLayoutItems?.Dispose();
			Parent = null;
		}

		[XmlIgnore]
		public IIeItem Parent { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute]
		public Guid Id { get; set; }

		[XmlIgnore]
		public LayoutItemFamily ItemFamily { get; set; }

        [XmlAttribute]
        public bool IsEffectFrameAutoSize { get; set; }

		[XmlAttribute]
		public double EffectFramePosX { get; set; }

		[XmlAttribute]
		public double EffectFramePosY { get; set; }

		[XmlAttribute]
		public double EffectFramePosZ { get; set; }

		[XmlAttribute]
		public double EffectFrameSizeX { get; set; }

		[XmlAttribute]
		public double EffectFrameSizeY { get; set; }

		[XmlAttribute]
		public double EffectFrameSizeZ { get; set; }

		[XmlAttribute]
		public double EffectFrameRotX { get; set; }

		[XmlAttribute]
		public double EffectFrameRotY { get; set; }

		[XmlAttribute]
		public double EffectFrameRotZ { get; set; }

		[XmlArray("LinkedLayoutItems")]
        [XmlArrayItem("LinkedLayoutItem")]
        public IeLinkedLayoutItems LinkedLayoutItems { get; set; }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            // The parent is cast to IeLayoutGroups, so a parent of any other type throws an
            // InvalidCastException, and a null parent throws a NullReferenceException.
            ItemFamily = ((IeLayoutGroups)parent).ItemFamily;
            LinkedLayoutItems.OnDeserialized(this);
        }

		/// <summary>
		/// Copies every attribute and ItemFamily. The copy gets a new, empty linked item list
		/// instead of this group's items.
		/// </summary>
		public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutGroup(parent, Name, Id, ItemFamily, IsEffectFrameAutoSize,
                                     EffectFramePosX, EffectFramePosY, EffectFramePosZ,
                                     EffectFrameSizeX, EffectFrameSizeY, EffectFrameSizeZ,
                                     EffectFrameRotX, EffectFrameRotY, EffectFrameRotZ);
        }
	}
}

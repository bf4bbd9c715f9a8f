/*
 * Root object of a layout export document, serialized as the Data element. It carries the model
 * version, one layout, the controllers and the DMX universes. The XmlInclude attributes let
 * XmlSerializer write and read the listed derived controller and bus types where a base type is
 * declared. Each child setter disposes the child it replaces and points the new one back to this
 * root. After loading, OnDeserialized walks the three children to restore their Parent links.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlRoot("Data")]
    [XmlInclude(typeof(IeIpController))]
    [XmlInclude(typeof(IeDmxUniverseCtrlBus))]
    [XmlInclude(typeof(IeDaliLineCtrlBus))]
    public class IeData : IIeItem
                          ,
                          IDisposable
    {
        private IeLayout _layout;
        private IeControllers _controllers;
        private IeDmxUniverses _dmxUniverses;

        /// <summary>
        /// Defaults ModelVersionNo to 1.
        /// </summary>
        public IeData() : this(1)
        {
        }

        /// <summary>
        /// Builds three empty children, each already parented to this object, so a new IeData is
        /// ready to fill.
        /// </summary>
        public IeData(int modelVersionNo)
        {
            Parent = null;
            Layout = new IeLayout {Parent = this};
            DmxUniverses = new IeDmxUniverses {Parent = this};
            Controllers = new IeControllers { Parent = this };
            ModelVersionNo = modelVersionNo;
            Name = "Data";
        }

        /// <summary>
        /// Disposes the layout, controllers and universes in that order, skipping any that are
        /// null.
        /// </summary>
        public void Dispose()
        {
            Layout?.Dispose();
            Controllers?.Dispose();
            DmxUniverses?.Dispose();
            Parent = null;
        }

        [XmlAttribute]
        public int ModelVersionNo { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlElement("Layout")]
        public IeLayout Layout
        {
            get => _layout;
            // The equality check returns early when the current layout is assigned again; without
            // it, the layout being assigned would be disposed. Otherwise the old layout is
            // disposed first, and a null value is stored without error.
            set
            {
                if (_layout == value)
                {
                    return;
                }

                _layout?.Dispose();

                _layout = value;

                if (_layout != null)
                {
                    _layout.Parent = this;
                }
            }
        }

        [XmlArray("Controllers")]
        public IeControllers Controllers
        {
            get => _controllers;
            // Follows the same rule as the Layout setter: reassigning the current collection does
            // nothing, and assigning a different one disposes the old collection first.
            set
            {
                if (_controllers == value)
                {
                    return;
                }

                _controllers?.Dispose();

                _controllers = value;

                if (_controllers != null)
                {
                    _controllers.Parent = this;
                }
            }
        }

        [XmlArray("DmxUniverses")]
        public IeDmxUniverses DmxUniverses
        {
            get => _dmxUniverses;
            set
            {
                if (_dmxUniverses == value)
                {
                    return;
                }

                _dmxUniverses?.Dispose();

                _dmxUniverses = value;

                if (_dmxUniverses != null)
                {
                    _dmxUniverses.Parent = this;
                }
            }
        }

        /// <summary>
        /// Sets Parent to null because this is the root, then restores the children's links. It
        /// throws a NullReferenceException if any of the three children is null.
        /// </summary>
        public void OnDeserialized(IIeItem parent)
        {
            Parent = null;
            Layout.OnDeserialized(this);
            Controllers.OnDeserialized(this);
            DmxUniverses.OnDeserialized(this);
        }

        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeData();
        }
    }
}

/*
 * Controller bus written under the XML type DmxUniverseBus. It passes an empty name to
 * IeControllerBus, and its shallow copy keeps only the Id under the new parent.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DmxUniverseBus")]
    public class IeDmxUniverseCtrlBus : IeControllerBus
    {
        public IeDmxUniverseCtrlBus() : this(null, Guid.Empty) { }

        public IeDmxUniverseCtrlBus(IIeItem parent, Guid id) : base(parent, string.Empty, id) { }

        public override IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDmxUniverseCtrlBus(parent, Id);
        }
    }
}

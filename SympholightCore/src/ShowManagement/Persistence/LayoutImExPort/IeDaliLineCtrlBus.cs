/*
 * Controller bus written under the XML type DaliLineBus. It passes an empty name to
 * IeControllerBus, and its shallow copy keeps only the Id under the new parent.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DaliLineBus")]
    public class IeDaliLineCtrlBus : IeControllerBus
    {
        public IeDaliLineCtrlBus() : this(null, Guid.Empty) { }

        public IeDaliLineCtrlBus(IIeItem parent, Guid id) : base(parent, string.Empty, id) { }

        public override IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDaliLineCtrlBus(parent, Id);
        }
    }
}

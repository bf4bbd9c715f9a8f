/*
 * Holds a line's Guid Id and a Parent back-reference, which OnDeserialized sets and Dispose
 * clears. ShallowCopy yields a new line that takes only the given parent.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    public class IeDaliLine : IIeItem, IDisposable
    {
        public void Dispose()
        {
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        public string Name { get; }

        public Guid Id { get; set; }

        public void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
        }

        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDaliLine
                   {
                           Parent = parent
                   };
        }
    }
}

/*
 * Holds a property identifier with its attribute list and finds an attribute in that list by
 * identifier.
 */
using System.Collections.Generic;

using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
    internal sealed class RdmProperty : IRdmProperty
    {
        private readonly string _identifier;
        private readonly IList<IRdmAttribute> _attributes;

        /// <summary>
        /// Keeps the given list itself rather than a copy, so Attributes shares that same list with
        /// the caller.
        /// </summary>
        public RdmProperty(string identifier, List<IRdmAttribute> attributes)
        {
            _identifier = identifier;
            _attributes = attributes;
        }

        public string Identifier
        {
            get
            {
                return _identifier;
            }
        }

        public IList<IRdmAttribute> Attributes
        {
            get
            {
                return _attributes;
            }
        }

        /// <summary>
        /// Scans the list in order and returns the first attribute whose Identifier equals the
        /// argument; returns null when nothing matches or the list is empty.
        /// </summary>
        public IRdmAttribute GetAttribute(string identifier)
        {
            foreach (var item in Attributes)
            {
                if (item.Identifier.Equals(identifier))
                {
                    return item;
                }
            }

            return null;
        }
    }
}

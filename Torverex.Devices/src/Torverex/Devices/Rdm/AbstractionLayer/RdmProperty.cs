/*
 * Named RDM property that keeps the attribute list it was given, as that same list object, and can
 * look up an attribute by identifier.
 */
using System.Collections.Generic;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.AbstractionLayer {
    internal class RdmProperty : IRdmProperty {
        public RdmProperty(string identifier, List<IRdmAttribute> attributes) {
            this.Identifier = identifier;
            this.Attributes = attributes;
        }

        public string Identifier {
            get;
        }

        public IList<IRdmAttribute> Attributes {
            get;
        }

        /// <summary>
        /// Linear scan that returns the first attribute whose Identifier equals the argument by
        /// ordinal, case-sensitive comparison, or null if none does. With duplicate identifiers,
        /// the earlier attribute wins.
        /// </summary>
        public IRdmAttribute GetAttribute(string identifier) {
            foreach (IRdmAttribute attribute in this.Attributes) {
                if (attribute.Identifier.Equals(identifier)) {
                    return attribute;
                }
            }
            return null;
        }
    }
}

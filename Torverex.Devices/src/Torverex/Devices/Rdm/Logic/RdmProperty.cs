/*
 * Holds an RDM property's identifier and attribute list; GetAttribute walks the list in order and
 * returns the first attribute whose identifier equals the argument, or null when none matches.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Rdm;

namespace Torverex.Devices.Rdm.Logic
{
	internal sealed class RdmProperty : IRdmProperty
    {
        private readonly String _identifier;
        private readonly IList<IRdmAttribute> _attributes;

        public RdmProperty(String identifier, List<IRdmAttribute> attributes)
        {
            _identifier = identifier;
            // The caller's list is stored, not copied, so later changes to it show through
            // Attributes.
            _attributes = attributes;
        }

        #region IRdmProperty Members

        public String Identifier
        {
            get { return _identifier; }
        }

        public IList<IRdmAttribute> Attributes
        {
            get { return _attributes; }
        }

        public IRdmAttribute GetAttribute(String identifier)
        {
            foreach (IRdmAttribute attribute in Attributes)
            {
                if (attribute.Identifier.Equals(identifier))
                    return attribute;
            }

            return null;
        }

        #endregion
    }
}

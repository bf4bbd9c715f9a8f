using System.Collections.Generic;

namespace Torverex.Contracts.Rdm
{
    /// <summary>
    /// Common interface for the different types of RDM properties.
    /// </summary>
    /// <remarks>
    /// This interface in combination with IRdmAttribute (+ subclasses) was inspired by the CIM naming scheme as used in WMI.
    /// <see cref="http://msdn.microsoft.com/en-us/library/aa376623(v=VS.85).aspx"/>
    /// </remarks>
    public interface IRdmProperty
    {
        /// <summary>
        /// Unique identifier for the property.
        /// </summary>
        string Identifier { get; }

        IList<IRdmAttribute> Attributes { get; }

        /// <summary>
        /// Looks up an attribute by its identifier string, as GetProperty does for properties. The
        /// implementation decides what an unknown identifier returns.
        /// </summary>
        IRdmAttribute GetAttribute(string identifier);
    }
}

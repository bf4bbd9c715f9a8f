using System.Collections.Generic;

namespace Torverex.Devices.Embedded.Rdm.ServiceManagement
{
    /// <summary>
    /// This class filters RDM requests which are not applicable for devices with specific e:1.31 packages identifiers. 
    /// E:1.31 package identifiers allow identify manufacturers and specific devices mane by them. 
    /// </summary>
    internal sealed class RdmRequestFilterTable
    {
        #region Fields

        private static readonly Dictionary<E131PackageIdentifier, HashSet<ushort>> s_parameterFilterTable;

        #endregion


        #region Construction

        static RdmRequestFilterTable()
        {
            s_parameterFilterTable = new Dictionary<E131PackageIdentifier, HashSet<ushort>>();

            // A single entry: for this manufacturer, package and command class only parameter 260
            // matches.
            s_parameterFilterTable.Add(
            new E131PackageIdentifier { ManufacturerId = 20300 /* manufacturer identifier */, PackageIdentifier = 16777216 /* package specific identifier */, CommandClass = 59 },
            new HashSet<ushort>(new ushort[] { 260 }));
        }

        #endregion

        #region Methods
        /// <summary>
        /// Identifies or not if a request defined by using parameters manufacturerId, commandClass and parameterId is applicable for the device specified with the E:1.31 identifiers mentioned as parameters.
        /// </summary>
        public static bool Filter(ushort manufacturerId, ushort commandClass, uint e131PackageIdentifier, ushort parameterId)
        {
            HashSet<ushort> applicableParameters;
            // The lookup needs E131PackageIdentifier to compare by value; all three fields must
            // match exactly.
            E131PackageIdentifier identifier = new E131PackageIdentifier { ManufacturerId = manufacturerId, CommandClass = commandClass, PackageIdentifier = e131PackageIdentifier };
            return s_parameterFilterTable.TryGetValue(identifier, out applicableParameters) && applicableParameters.Contains(parameterId);
        }
        #endregion
    }
}

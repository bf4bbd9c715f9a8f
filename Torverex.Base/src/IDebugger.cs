using Torverex.Base.Protection;

namespace Torverex.Base
{
    /// <summary>
    /// Tells the parts that gate what they offer by licence the licence level currently in force.
    /// </summary>
    internal interface IDebugger
    {
        /// <summary>
        /// The consolidated licence level of all licence sources.
        /// </summary>
        LicenseLevel LicenseLevel { get; }
    }
}

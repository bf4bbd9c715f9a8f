using System.Runtime.CompilerServices;
using Torverex.Devices.Rdm.Model.DesignTimeModel;

namespace Torverex.Tests.Devices
{
    /// <summary>
    /// The RDM parameter lookup table is one dictionary for the process, filled without a lock by
    /// the first design-time model. The program builds one model; test classes of different
    /// collections build theirs side by side, so the first one is built before any test runs.
    /// </summary>
    internal static class RdmLookupTableSetup
    {
        [ModuleInitializer]
        internal static void FillLookupTable() => new RdmDesignTimeModel();
    }
}

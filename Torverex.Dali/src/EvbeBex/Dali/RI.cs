/*
 * Creates a line engine as an MI over the given manager and device interface class GUID, passing
 * false as the third argument and then setting LineInputType.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace EvbeBex.Dali
{
    internal sealed class RI
    {
        public RI()
        {
        }

        public static IDaliLineEngine CreateUniversalHidEngine(Torverex.Dali.DaliManager relatedFactory, System.Guid systemDeviceInterfaceClassGuid, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineInputType lineInputType)
        {
            return new MI(relatedFactory, systemDeviceInterfaceClassGuid, false) { LineInputType = lineInputType };
        }
    }
}

/*
 * Declares the DALI address descriptor that AddDaliInputFunction attaches to each DALI input
 * function it creates.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;

namespace Torverex.OldRenderEngine.Dali
{
    public sealed class DaliAddressDescriptor : DeviceFunctionAddressDescriptor
    {
        #region Construction/Destruction
        public DaliAddressDescriptor()
        {
        }
        #endregion
    }
}

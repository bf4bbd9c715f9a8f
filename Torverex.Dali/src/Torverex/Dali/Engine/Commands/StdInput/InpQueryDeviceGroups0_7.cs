/*
 * Declares an internal class with no base type and no state, offering only an empty parameterless
 * constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceGroups0_7
    {
        #region constructors

        public InpQueryDeviceGroups0_7()
        {
        }

        #endregion constructors
    }
}

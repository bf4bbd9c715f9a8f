/*
 * Declares an internal class with no fields and no base type; its only member is an empty
 * constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceGroups8_15
    {
        #region constructors

        public InpQueryDeviceGroups8_15()
        {
        }

        #endregion constructors
    }
}

/*
 * Declares an internal class whose only member is an empty parameterless constructor; it holds no
 * state and has no base class.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpAddToDeviceGroups0_15ByDtr2Dtr1
    {
        #region constructors

        public InpAddToDeviceGroups0_15ByDtr2Dtr1()
        {
        }

        #endregion constructors
    }
}

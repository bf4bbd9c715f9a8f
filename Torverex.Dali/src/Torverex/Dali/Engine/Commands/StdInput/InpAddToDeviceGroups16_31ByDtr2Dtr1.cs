/*
 * Declares an internal class with no base class and no state, whose only member is an empty
 * parameterless constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpAddToDeviceGroups16_31ByDtr2Dtr1
    {
        #region constructors

        public InpAddToDeviceGroups16_31ByDtr2Dtr1()
        {
        }

        #endregion constructors
    }
}

/*
 * Declares an internal class with no base class and no fields, whose only member is an empty
 * parameterless constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpRemoveFromDeviceGroups0_15ByDtr2Dtr1
    {
        #region constructors

        public InpRemoveFromDeviceGroups0_15ByDtr2Dtr1()
        {
        }

        #endregion constructors
    }
}

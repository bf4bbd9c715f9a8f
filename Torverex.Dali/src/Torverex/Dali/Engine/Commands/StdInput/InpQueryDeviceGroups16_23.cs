/*
 * Declares an internal class whose only member is an empty parameterless constructor, with no base
 * type or fields.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceGroups16_23
    {
        #region constructors

        public InpQueryDeviceGroups16_23()
        {
        }

        #endregion constructors
    }
}

/*
 * Declares an internal stateless class with no base class, containing only an empty parameterless
 * constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryDeviceGroups24_31
    {
        #region constructors

        public InpQueryDeviceGroups24_31()
        {
        }

        #endregion constructors
    }
}

/*
 * Declares an internal stateless class with no base type, containing only an empty parameterless
 * constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryInputDeviceError
    {
        #region constructors

        public InpQueryInputDeviceError()
        {
        }

        #endregion constructors
    }
}

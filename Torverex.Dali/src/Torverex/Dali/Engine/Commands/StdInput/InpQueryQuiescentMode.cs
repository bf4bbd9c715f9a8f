/*
 * Declares an internal stateless class with no base type and only an empty constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryQuiescentMode
    {
        #region constructors

        public InpQueryQuiescentMode()
        {
        }

        #endregion constructors
    }
}

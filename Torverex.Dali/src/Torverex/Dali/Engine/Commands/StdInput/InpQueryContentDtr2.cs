/*
 * Declares an internal stateless class whose single member is an empty parameterless constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryContentDtr2
    {
        #region constructors

        public InpQueryContentDtr2()
        {
        }

        #endregion constructors
    }
}

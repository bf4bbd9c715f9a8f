/*
 * Declares an internal class with no base type and no fields, holding only an empty constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryContentDtr1
    {
        #region constructors

        public InpQueryContentDtr1()
        {
        }

        #endregion constructors
    }
}

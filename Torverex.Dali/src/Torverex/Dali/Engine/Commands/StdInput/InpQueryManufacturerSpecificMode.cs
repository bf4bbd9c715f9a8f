/*
 * Declares an internal class with no base class and no fields, holding only an empty constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryManufacturerSpecificMode
    {
        #region constructors

        public InpQueryManufacturerSpecificMode()
        {
        }

        #endregion constructors
    }
}

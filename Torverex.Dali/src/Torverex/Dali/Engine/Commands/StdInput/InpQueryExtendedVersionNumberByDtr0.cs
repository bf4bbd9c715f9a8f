/*
 * Declares an internal class with no base class and no fields, whose only member is an empty
 * parameterless constructor.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine.Commands.StdInput
{
    internal class InpQueryExtendedVersionNumberByDtr0
    {
        #region constructors

        public InpQueryExtendedVersionNumberByDtr0()
        {
        }

        #endregion constructors
    }
}

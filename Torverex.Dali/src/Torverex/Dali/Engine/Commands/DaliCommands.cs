/*
 * Declares an empty internal abstract class with no members and no constructors.
 */
using Torverex.Dali.Engine.Commands.StdInfos;
using Torverex.Dali.Interface;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Dali.Engine.Commands
{
    internal abstract class DaliCommands
    {
    }
}

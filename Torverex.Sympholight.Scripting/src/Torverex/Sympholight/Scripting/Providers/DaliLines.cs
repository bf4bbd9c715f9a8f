/*
 * Exposes the Dali lines to scripts by reading each value from the shared Bridge on every call.
 * Nothing is cached, so Count and the lookups reflect whatever the bridge returns at that moment.
 */
using Torverex.Contracts.Dali;
using static Torverex.Sympholight.Scripting.Providers.ScriptingBridge;

namespace Torverex.Sympholight.Scripting.Providers
{
    internal sealed class DaliLines : IDaliLines
    {
        public int Count => Bridge.LinesCount;

        public ILine GetById(System.Guid id)
        {
            return Bridge.LinesGetById(id);
        }

        public ILine GetByIdentifier(string identifier)
        {
            return Bridge.LinesGetByIdentifier(identifier);
        }

        public ILine[] GetAllLines()
        {
            return Bridge.LinesGetAllLines();
        }
    }
}

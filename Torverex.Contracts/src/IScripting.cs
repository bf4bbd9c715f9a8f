/*
 * Raises BeforeShutDownScripting so subscribers can act before scripting shuts down.
 */
using System;

namespace Torverex.Contracts
{
    public interface IScripting
    {
        event EventHandler BeforeShutDownScripting;
    }
}

/*
 * Disposable contract that adds one event, BeforeDisposing, with plain EventArgs.
 */
using System;

namespace Torverex.Contracts.Internal
{
    public interface IScriptServiceLocator : IDisposable
    {
        event EventHandler BeforeDisposing;
    }
}

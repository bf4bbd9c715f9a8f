/*
 * Disposable dispatcher contract: Dispatch returns nothing, while TryDispatch returns a bool.
 */
using System;

namespace A
{
    internal interface IEventDispatcher : IDisposable
    {
        void Dispatch(object sender, JH eventArgs);

        bool TryDispatch(object sender, JH eventArgs);
    }
}

/*
 * An item with an Int32 Key; the keyed queue and the dictionary constrain their values to it.
 */
using System;

namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IKeyedItem
    {
        Int32 Key { get; }
    }
}

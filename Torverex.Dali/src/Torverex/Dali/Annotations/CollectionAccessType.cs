/*
 * Flags enum in which UpdatedContent combines ModifyExistingContent (2) with bit 4, giving 6.
 */
using System;

namespace Torverex.Dali.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        UpdatedContent = ModifyExistingContent | 4
    }
}

using System;


namespace Torverex.Content.Model
{
    /// <summary>
    /// Bits: 1 design time, 2 runtime read, 4 owner write, 8 any write. Example: FullAccess is
    /// 1|2|4|8 = 15; test with HasFlag, since composites overlap.
    /// </summary>
    [Flags]
    public enum ContentObjectPropertyAccess
    {
        DesignTimeOnly = 1,

        DesignTimeRuntimeReadable = DesignTimeOnly | 2,

        RuntimeOwnerWrite = 2 | 4,

        RuntimeReadWrite = RuntimeOwnerWrite | 8,

        FullAccess = RuntimeReadWrite | DesignTimeOnly,

        /// <summary>
        /// The bit that every access with a runtime property carries.
        /// </summary>
        RuntimeOnly = 2
    }
}

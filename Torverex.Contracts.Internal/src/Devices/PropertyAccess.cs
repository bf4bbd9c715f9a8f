namespace Torverex.Contracts.Internal.Devices
{
    /// <summary>
    /// Tells how a device property may be accessed.
    /// </summary>
    public enum PropertyAccess
    {
        /// <summary>
        /// No access defined.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// The property can only be read.
        /// </summary>
        ReadOnly,

        /// <summary>
        /// The property can only be written.
        /// </summary>
        WriteOnly,

        /// <summary>
        /// The property can be read and written and is kept in persistent memory.
        /// </summary>
        ReadWritePersistent = 5,

        /// <summary>
        /// The property can be read and written but is not kept.
        /// </summary>
        ReadWriteTransient,

        /// <summary>
        /// The property is fixed once set.
        /// </summary>
        Static,

        // Other names under which callers use the same kinds of access. A read-write property is a
        // persistent one: DeviceConfiguration reads only ReadOnly and ReadWritePersistent.
        ReadWrite = ReadWritePersistent,
        ReadWriteLimited = ReadWritePersistent,
        Read = ReadOnly,
        Get = ReadOnly,
        R = ReadOnly,
        Ro = ReadOnly,
        RW = ReadWrite,
        AllAccess = ReadWrite
    }
}

namespace SympholightCore.Workflow.Model
{
    using System;

    /// <summary>
    /// Each wider level includes the bits of the narrower one: 0x1 design time, 0x2 runtime read,
    /// 0x4 runtime owner write, 0x8 runtime write; 0x3 is 0x1 plus 0x2, and 0xF sets all four.
    /// </summary>
    [Flags]
    public enum WorkflowPropertyAccess
    {
        /// <summary>
        /// This property is available during design time only.
        /// </summary>
        DesignTimeOnly = 0x0001,

        /// <summary>
        /// This property is available during design time and readable while running a workflow.
        /// </summary>
        DesignTimeRuntimeReadable = 0x0003,

        /// <summary>
        /// This property can be changed by the owning block while running.
        /// </summary>
        RuntimeOwnerWrite = 0x0006,

        /// <summary>
        /// This property can be read and written while running.
        /// </summary>
        RuntimeReadWrite = 0x000E,

        /// <summary>
        /// This property is available at design time and runtime with full access.
        /// </summary>
        FullAccess = 0x000F,
    }
}

/*
 * Flag bits where Both = Active | Passive = 1 | 2 = 3.
 */
using System;

namespace SympholightCore.Workflow.Model
{
    [Flags]
    public enum AllowedPortModes
    {
        Active = 1,
        Passive = 2,
        Both = 3
    }
}

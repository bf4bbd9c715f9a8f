/*
 * RDM observer and sender options: which devices or ports a block targets, and whether an observed
 * value is taken as minimum, maximum, average or change.
 */
using System.ComponentModel;

namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    public enum RdmObserverBlockTarget
    {
        [Description("Any")]
        Any,
        [Description("Single Device")]
        SingleDevice,
        [Description("Layout Group")]
        LayoutGroup
    }
    
    public enum RdmObserverValueSource
    {
        Minimum,
        Maximum,
        Average,
        Change
    }

    public enum RdmSenderBlockTarget
    {
        [Description("All Controllers")]
        AllControllers,
        [Description("Controller Ports")]
        ControllerPorts,
        [Description("Single Port")]
        SinglePort,      
    }
}

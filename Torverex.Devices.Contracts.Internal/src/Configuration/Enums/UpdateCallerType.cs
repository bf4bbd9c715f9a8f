namespace Torverex.Devices.Contracts.Internal.Configuration.Enums
{
    /// <summary>
    /// Identifies which operation triggered an update; None is the default value 0.
    /// </summary>
    public enum UpdateCallerType
    {
        None,

        ProjectLoader,

        AutoAddressCommand,

        AddDaliDeviceCommand,

        External,

        /// <summary>
        /// The show's persistent model is read into the system model.
        /// </summary>
        Model,

        /// <summary>
        /// An observer loads the topology configuration it watches (DmxOutputUniversesObserver).
        /// </summary>
        TopologyConfigurationUpdate,

        /// <summary>
        /// The show topology is loaded (ChannelSpecsManagerSystemModelObserver).
        /// </summary>
        LoadShowTopology,

        /// <summary>
        /// The show topology is loaded again in the neutral state (ChannelSpecsManagerSystemModelObserver).
        /// </summary>
        ReloadShowTopologyInNeutralState,

        /// <summary>
        /// The advanced show is started (RdmShowTopologyObserver).
        /// </summary>
        StartAdvancedShow,

        /// <summary>
        /// A whole layout exchange file is imported (LayoutImExPorter).
        /// </summary>
        Project,

        /// <summary>
        /// The devices of one layout group or the background items of a layout are imported
        /// (LayoutImExPorter).
        /// </summary>
        Group,
    }
}

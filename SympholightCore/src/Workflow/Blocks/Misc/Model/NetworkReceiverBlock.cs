namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    using Torverex.Base.Utils;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;
    using SympholightCore.Workflow.Model.Descriptors;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This block receives data from the network and dispatches it to the configured ports
    /// </summary>
    public static class NetworkReceiverBlock
    {
        /// <summary>
        /// Receiver block descriptor. The port list beyond Enable and IsEnabled is not fixed here:
        /// it is built per instance from ConfiguredPorts and ConfiguredGroups.
        /// </summary>
        public readonly static IBlockType Type;

        public readonly static InterchangeableInputDescriptor PortInput;

        public readonly static StringBlockPropertyDescriptor EncryptionKey;
        public readonly static StringBlockPropertyDescriptor ConfiguredPorts;
        public readonly static StringBlockPropertyDescriptor ConfiguredGroups;

        static NetworkReceiverBlock()
        {
            // The default port 5984 matches the sender's default, so an unconfigured sender and
            // receiver pair up.
            PortInput = new InterchangeableInputDescriptor(new Int64PortDescriptor("Port", "Port", PortDirection.In, AllowedPortModes.Passive),
                                                              new Int64BlockPropertyDescriptor("Port", "Port", 5984L, description: "The port to receive from. Must be the same value as configured at the sender(s)."),
                                                              InterchangeableInputType.Property);
            EncryptionKey = new StringBlockPropertyDescriptor(nameof(EncryptionKey), "Encryption Key", string.Empty, description: "A key to encrypt the transferred data. Sender and Receiver must use the same key for successful transfer. Leave empty to transfer the data unencrypted.");
            // Entry format: "d:" or "e:" followed by the Base64 name. For example "d:X,e:Y"
            // declares one data port named by X and one event port named by Y.
            ConfiguredPorts = new StringBlockPropertyDescriptor(nameof(ConfiguredPorts), nameof(ConfiguredPorts), string.Empty, description: "A comma-separated list of ports to be created. Each entry starts with d: for data or e: for event. The port name follows Base64-encoded.");
            // A non-empty group list multiplies the ports. Two groups and three port entries give
            // six ports.
            ConfiguredGroups = new StringBlockPropertyDescriptor(nameof(ConfiguredGroups), nameof(ConfiguredGroups), string.Empty, description: "A comma-separated list of groups to be created. The group name follows Base64-encoded. If not empty, each port is created for each specified group.");

            var ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled };
            var inputs = new InterchangeableInputDescriptor[] { PortInput };

            // Both lists are hidden from the property grid, so they are edited by means other than
            // the grid. Their string format is what OnPropertyChanged parses.
            ConfiguredPorts.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            ConfiguredGroups.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

            var properties = new BlockPropertyDescriptor[] { EncryptionKey, ConfiguredPorts, ConfiguredGroups };

            Type = new BlockType(nameof(NetworkReceiverBlock), "Receive from Network", true, ports, properties, inputs);
        }
    }

    /// <summary>
    /// Runtime specialized design time block.
    /// </summary>
    /// <seealso cref="SympholightCore.Workflow.Model.DesignTimeBlock" />
    internal sealed class NetworkReceiverDesignTimeBlock : DesignTimeBlock
    {
        public NetworkReceiverDesignTimeBlock(IDesignTimeWorkflowModel owner,
                                         double posX, double posY,
                                         Guid tabView, Guid blockId,
                                         WorkflowScheduleModes scheduleMode,
                                         Guid scheduleInstance)
            : base(owner, NetworkReceiverBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
        }

        /// <summary>
        /// Rebuilds the dynamic ports whenever either list property changes. Other property changes
        /// only run the base handler.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Descriptor == NetworkReceiverBlock.ConfiguredPorts ||
                property.Descriptor == NetworkReceiverBlock.ConfiguredGroups)
            {
                // This assumes neither value is null, because Split is called on them directly.
                var portsConfig = GetPropertyValue<string, string>(NetworkReceiverBlock.ConfiguredPorts);
                var groupsConfig = GetPropertyValue<string, string>(NetworkReceiverBlock.ConfiguredGroups);

                var portsWithDisplayName = new List<Tuple<string, string>>();

                // Without groups the id stays the raw entry. Here the prefix is not checked before
                // Substring(2), so every entry must be at least two characters long and its
                // remainder must be valid Base64.
                if (string.IsNullOrEmpty(groupsConfig))
                {
                    portsWithDisplayName.AddRange(portsConfig.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                             .Select(id => new Tuple<string, string>(id, Base64.Decode(id.Substring(2), System. Text.Encoding.UTF8))));
                }
                else
                {
                    // The group loop is outer and the port loop inner, so ports are ordered group
                    // by group.
                    foreach (var group in groupsConfig.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        foreach (var portConfig in portsConfig.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // In grouped mode, entries without a known prefix are skipped before
                            // any decoding.
                            if (portConfig.StartsWith("d:", StringComparison.Ordinal) ||
                                portConfig.StartsWith("e:", StringComparison.Ordinal))
                            {
                                var groupName = Base64.Decode(group, System.Text.Encoding.UTF8);
                                var portName = Base64.Decode(portConfig.Substring(2), System.Text.Encoding.UTF8);
                                // Group name and port name are joined with one space to form the
                                // display name.
                                var portNameComplete = groupName + " " + portName;
                                // The id puts the still-encoded group between the prefix and the
                                // port name. Entry "d:P" in group G becomes id "d:G:P" and later
                                // port id "G:P", which keeps ids distinct across groups.
                                portsWithDisplayName.Add(new Tuple<string, string>(portConfig.Substring(0, 2) + group + ":" + portConfig.Substring(2), portNameComplete));
                            }
                        }
                     }
                }

                //Get non-dynamic ports
                var ports = new List<IDesignTimePort>(Ports.Where(port => !(port is DynamicDesignTimeDataPort) && !(port is DesignTimeEventOutPort)));

                //Add existing ports again, create those which do not yet exist
                foreach (var (id, name) in portsWithDisplayName)
                {
                    // The prefix decides the port kind. The two-character prefix is removed to
                    // form the actual port id.
                    if (id.StartsWith("d:", StringComparison.Ordinal))
                    {
                        //Data port. The "d:" prefix is clipped from the id.
                        var trimmedId = id.Substring(2);
                        // An existing data port with the same id is reused, not recreated, so the
                        // port object survives a reconfiguration.
                        if (GetPort(trimmedId) is DesignTimeDataPort dataPort)
                        {
                            ports.Add(dataPort);
                            continue;
                        }

                        // An output that accepts exactly one data type, chosen from the primitive
                        // types in reversed list order.
                        var portDesscriptor = new List<IPortDescriptor>() { new DynamicPortDescriptor(trimmedId, name, PortDirection.Out, AllowedPortModes.Active, null, 1, 1, AllPrimitiveDataTypes.List.Reverse().ToArray()) };
                        ports.AddRange(CreateDesignTimePorts(portDesscriptor));
                    }
                    else if (id.StartsWith("e:", StringComparison.Ordinal))
                    {
                        //Event port. The "e:" prefix is clipped from the id.
                        var trimmedId = id.Substring(2);
                        // Event ports are reused by id in the same way as data ports.
                        if (GetPort(trimmedId) is DesignTimeEventOutPort eventPort)
                        {
                            ports.Add(eventPort);
                            continue;
                        }

                        var portDesscriptor = new List<IPortDescriptor>() { new EventOutPortDescriptor(trimmedId, name) };
                        ports.AddRange(CreateDesignTimePorts(portDesscriptor));
                    }

                    //Ignore unknown port configuration (e.g. maybe from future versions)
                }
                // Replaces the whole port set. Dynamic ports whose id is no longer configured are
                // dropped, because only the non-dynamic ports and the ports re-added above are in
                // the list.
                SetPorts(ports);
            }
        }
    }

    /// <summary>
    /// Design time block factory.
    /// </summary>
    /// <seealso cref="SympholightCore.Workflow.Model.DesignTimeBlockFactory" />
    internal sealed class NetworkReceiverDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// The field name says mutex group, but this element describes the receiver block under
        /// "Interface". It reuses the block type's display name.
        /// </summary>
        private static readonly HierarchyElement _mutexGroupHierarchyElement = new HierarchyElement("Interface",
                                                                                                    NetworkReceiverBlock.Type.DisplayName,
                                                                                                    110,
                                                                                                    41,
                                                                                                    string.Empty,
                                                                                                    "Use this block to receive data from the network and dispatch it to the configured ports.",
                                                                                                    true, true, false);

        /// <summary>
        /// Private constructor. Use Instance.
        /// </summary>
        private NetworkReceiverDesignTimeBlockFactory()
            : base(NetworkReceiverBlock.Type, _mutexGroupHierarchyElement)
        {
        }

        /// <summary>
        /// Shared factory instance. It is a public static field, not readonly.
        /// </summary>
        public static NetworkReceiverDesignTimeBlockFactory Instance = new NetworkReceiverDesignTimeBlockFactory();

        /// <summary>
        /// This block does not create instance based blocks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if created sequences; otherwise, <c>false</c>.
        /// </value>
        public override bool CreatesInstanceBasedBlocks => false;

        /// <summary>
        /// Creates the design time block corresponding to the block type specified in the
        /// constructor.
        /// </summary>
        /// <param name="owner">The design time workflow model the result should belong to.</param>
        /// <param name="targetId">
        /// The workflow content model's identifier of the referenced configuration
        /// element the block references to.
        /// </param>
        /// <param name="posX">The initial X position of the design time block.</param>
        /// <param name="posY">The initial Y position of the design time block.</param>
        /// <param name="tabView">The editor tab page the block will be contained to.</param>
        /// <param name="blockId">
        /// The identifier of the <see cref="IDesignTimeBlock"/> for
        /// exact identification.
        /// </param>
        /// <param name="scheduleMode">
        /// The identifier specifying the schedule mode
        /// </param>
        /// <param name="scheduleInstance">
        /// Each schedule has an identifier, too, for exact identification
        /// </param>
        /// <returns>
        /// The newly create design time block.
        /// </returns>
        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            => new NetworkReceiverDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
    }
}

/*
 * Declares the descriptors for a block that sends data over the network: a target IP address and a
 * port as interchangeable inputs, an encryption key, and two hidden strings listing the configured
 * ports and groups. The static constructor builds each descriptor, gathers them into port, input
 * and property arrays, and assigns Type last from those arrays.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using System;

    /// <summary>
    /// This block sends data via network
    /// </summary>
    public static class NetworkSenderBlock
    {
        public readonly static IBlockType Type;

        public readonly static InterchangeableInputDescriptor IpAddressInput;
        public readonly static InterchangeableInputDescriptor PortInput;

        public readonly static StringBlockPropertyDescriptor EncryptionKey;
        public readonly static StringBlockPropertyDescriptor ConfiguredPorts;
        public readonly static StringBlockPropertyDescriptor ConfiguredGroups;

        static NetworkSenderBlock()
        {
            // Each interchangeable input pairs a passive input port with a block property under
            // the same identifier, so the value can come either from a connection or from the
            // property.
            IpAddressInput = new InterchangeableInputDescriptor(new StringPortDescriptor("IpAddress", "Target IP Address(es)", PortDirection.In, AllowedPortModes.Passive),
                                                                  new StringBlockPropertyDescriptor("IpAddress", "Target IP Address(es)", string.Empty, description: "Set one or more (comma-separated without spaces) IP addresses here to unicast to these addresses. If empty, broadcast is used."),
                                                                  InterchangeableInputType.Property);
            // The default 5984 equals the default of the receiver block's Port input, so an
            // unchanged sender and receiver use the same port.
            PortInput = new InterchangeableInputDescriptor(new Int64PortDescriptor("Port", "Port", PortDirection.In, AllowedPortModes.Passive),
                                                              new Int64BlockPropertyDescriptor("Port", "Port", 5984L, description: "The port to send to. Must be the same value as configured at the receiver(s) the data is intended for."),
                                                              InterchangeableInputType.Property);
            EncryptionKey = new StringBlockPropertyDescriptor(nameof(EncryptionKey), "Encryption Key", string.Empty, description: "A key to encrypt the transferred data. Sender and Receiver must use the same key for successful transfer. Leave empty to transfer the data unencrypted.");
            // Uses the same entry format as the receiver block: each comma-separated entry is a
            // "d:" or "e:" prefix followed by a Base64 port name.
            ConfiguredPorts = new StringBlockPropertyDescriptor(nameof(ConfiguredPorts), nameof(ConfiguredPorts), string.Empty, description: "A comma-separated list of ports to be created. Each entry starts with d: for data or e: for event. The port name follows Base64-encoded.");
            ConfiguredGroups = new StringBlockPropertyDescriptor(nameof(ConfiguredGroups), nameof(ConfiguredGroups), string.Empty, description: "A comma-separated list of groups to be created. The group name follows Base64-encoded. If not empty, each port is created for each specified group.");

            // Only the shared Enable and IsEnabled ports are declared statically; no data or event
            // ports are declared here.
            var ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled };

            var inputs = new InterchangeableInputDescriptor[] { IpAddressInput, PortInput };

            // Both configuration strings are hidden from the property grid but still listed in the
            // properties array below.
            ConfiguredPorts.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            ConfiguredGroups.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

            var properties = new BlockPropertyDescriptor[] { EncryptionKey, ConfiguredPorts, ConfiguredGroups };

            // Assigned last because BlockType takes the arrays built above, which hold the already
            // initialised descriptors.
            Type = new BlockType(nameof(NetworkSenderBlock), "Send to Network", true, ports, properties, inputs);
        }
    }
}

using Sympholight.Workflow.ViewModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// The block type that publishes the values of its input ports to topics of the internal
    /// MQTT broker; one input port per configured item.
    /// </summary>
    internal static class MqttSenderBlock
    {
        /// <summary>
        /// Input port identifiers are this prefix plus the identifier of their item.
        /// </summary>
        public const string InputPortIdentifierPrefix = "MqttIn_";

        public static readonly IBlockType Type;

        public static readonly SerializableBlockPropertyDescriptor<MqttSendBlockItemListModel> MqttValuesSetup;

        static MqttSenderBlock()
        {
            MqttValuesSetup = new SerializableBlockPropertyDescriptor<MqttSendBlockItemListModel>("MqttValuesSetup", "MQTT Values",
                new MqttSendBlockItemListModel(), WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The values to publish: one input port each, with its topic and whether the broker retains it.");

            Type = new BlockType("MqttSender", "Send MQTT (Experimental)", false,
                new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled },
                new BlockPropertyDescriptor[] { MqttValuesSetup });
        }

        /// <summary>
        /// Gets the data type of the ports of the given value type.
        /// </summary>
        public static IBlockDataType GetDataType(MqttValueType valueType)
        {
            switch (valueType)
            {
                case MqttValueType.Bool:
                    return BoolBlockProperty.Type;
                case MqttValueType.Int64:
                    return Int64BlockProperty.Type;
                case MqttValueType.Double:
                    return DoubleBlockProperty.Type;
                case MqttValueType.DateTime:
                    return DateTimeBlockProperty.Type;
                default:
                    return StringBlockProperty.Type;
            }
        }
    }

    /// <summary>
    /// The block type that sets its output ports from the messages of topics of the internal
    /// MQTT broker; one output port per configured item.
    /// </summary>
    internal static class MqttReceiverBlock
    {
        /// <summary>
        /// Output port identifiers are this prefix plus the identifier of their item.
        /// </summary>
        public const string OutputPortIdentifierPrefix = "MqttOut_";

        public static readonly IBlockType Type;

        public static readonly SerializableBlockPropertyDescriptor<MqttReceiveBlockItemListModel> MqttValuesSetup;

        static MqttReceiverBlock()
        {
            MqttValuesSetup = new SerializableBlockPropertyDescriptor<MqttReceiveBlockItemListModel>("MqttValuesSetup", "MQTT Values",
                new MqttReceiveBlockItemListModel(), WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The topics to subscribe to: one output port each, set from the messages of its topic.");

            Type = new BlockType("MqttReceiver", "Receive MQTT (Experimental)", false,
                new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled },
                new BlockPropertyDescriptor[] { MqttValuesSetup });
        }
    }
}

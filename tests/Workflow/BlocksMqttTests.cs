using System;
using System.Linq;
using Sympholight.Workflow.ViewModel;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The MQTT send block of the designer: its ports follow the list of values it publishes.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksMqttTests
    {
        [Fact]
        public void SendBlockHasOneTypedInputPerConfiguredValueAndKeepsTheListWhenStored()
        {
            var design = new DesignTimeWorkflowModel();
            design.RegisterBlockFactory(MqttSenderDesignTimeBlockFactory.Instance);
            var tab = design.CreateTab("Main").TabIdentifier;
            var block = design.CreateDesignTimeBlock(MqttSenderBlock.Type, 0, 0, tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);

            var values = new MqttSendBlockItemListModel
            {
                new MqttSendBlockItemModel("level", MqttValueType.Double, "hall/level", true),
                new MqttSendBlockItemModel("on", MqttValueType.Bool, "hall/on", false)
            };
            block.GetProperty(MqttSenderBlock.MqttValuesSetup).Value = values;

            var level = (IDesignTimeDataPort)block.FindPortByIdentifier(MqttSenderBlock.InputPortIdentifierPrefix + "level");
            var on = (IDesignTimeDataPort)block.FindPortByIdentifier(MqttSenderBlock.InputPortIdentifierPrefix + "on");
            Assert.Same(DoubleDataType.Instance, level.CurrentDataType);
            Assert.Same(BoolDataType.Instance, on.CurrentDataType);
            Assert.Equal(PortDirection.In, level.Direction);

            // A value taken out of the list loses its port; a changed type gets a new port.
            block.GetProperty(MqttSenderBlock.MqttValuesSetup).Value = new MqttSendBlockItemListModel
            {
                new MqttSendBlockItemModel("level", MqttValueType.Int64, "hall/level", true)
            };
            Assert.Null(block.FindPortByIdentifier(MqttSenderBlock.InputPortIdentifierPrefix + "on"));
            Assert.Same(Int64DataType.Instance, ((IDesignTimeDataPort)block.FindPortByIdentifier(MqttSenderBlock.InputPortIdentifierPrefix + "level")).CurrentDataType);

            var stored = new MqttSendBlockItemListModel(values.Serialize());
            Assert.Equal(new[] { "hall/level", "hall/on" }, stored.Select(i => i.Topic));
            Assert.True(stored[0].IsRetain);
            Assert.Equal(MqttValueType.Bool, stored[1].ValueType);
            Torverex.Base.IoC.Dispose();
        }
    }
}

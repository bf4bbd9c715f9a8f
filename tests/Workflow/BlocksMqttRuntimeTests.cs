using System;
using System.Linq;
using System.Text;
using Sympholight.Workflow.ViewModel;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using Torverex.Base;
using Torverex.DistributedData.NetFramework;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The MQTT blocks of a running workflow without the dongle features they need (the dongle
    /// stand-in grants none): the sender fails on every value, the receiver drops every message.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksMqttRuntimeTests : IDisposable
    {
        private readonly WorkflowTestHost _host = new WorkflowTestHost(
            (StringBuilderDesignTimeBlockFactory.Instance, StringBuilderRuntimeBlockFactory.Instance),
            (MqttSenderDesignTimeBlockFactory.Instance, new MqttSenderRuntimeBlockFactory()),
            (MqttReceiverDesignTimeBlockFactory.Instance, new MqttReceiverRuntimeBlockFactory()));

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void UnlicensedSenderReportsTheFailedRunForEachValue()
        {
            var sender = _host.Create(MqttSenderBlock.Type);
            sender.GetProperty(MqttSenderBlock.MqttValuesSetup).Value = new MqttSendBlockItemListModel
            {
                new MqttSendBlockItemModel("text", MqttValueType.String, "hall/text", true)
            };
            var text = _host.Create(StringBuilderBlock.Type);
            text.GetPort(StringBuilderBlock.Output).Connect(sender.Ports.First(p => p.Identifier == MqttSenderBlock.InputPortIdentifierPrefix + "text"));

            WaitFor(() => _host.Runtime.FindBlock(sender.Id) != null);
            var runtimeSender = _host.Runtime.FindBlock(sender.Id);
            Assert.False(runtimeSender.ExecutionFailed);

            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "lamp on";
            WaitFor(() => Equals(_host.RuntimeValue(sender, MqttSenderBlock.InputPortIdentifierPrefix + "text"), "lamp on") && runtimeSender.ExecutionFailed);
            Assert.Equal("lamp on", _host.RuntimeValue(sender, MqttSenderBlock.InputPortIdentifierPrefix + "text"));
            Assert.True(runtimeSender.ExecutionFailed);
        }

        [Fact]
        public void UnlicensedReceiverLeavesItsOutputAtItsStartValueWhenAMessageArrives()
        {
            var receiver = _host.Create(MqttReceiverBlock.Type);
            receiver.GetProperty(MqttReceiverBlock.MqttValuesSetup).Value = new MqttReceiveBlockItemListModel
            {
                new MqttReceiveBlockItemModel("level", MqttValueType.Double, "hall/level")
            };
            var portId = MqttReceiverBlock.OutputPortIdentifierPrefix + "level";
            WaitFor(() => _host.Runtime.FindBlock(receiver.Id)?.GetPortById(portId) != null);
            Assert.NotNull(_host.Runtime.FindBlock(receiver.Id).GetPortById(portId));

            IoC.Get<DataHubClient>().NotifyMqttMessageReceived("hall/level", Encoding.UTF8.GetBytes("2.5"), "test");

            // The handler runs on the notifying thread, so a licensed receiver would have parsed 2.5 by now.
            Assert.Equal(0d, _host.RuntimeValue(receiver, portId));
        }
    }
}

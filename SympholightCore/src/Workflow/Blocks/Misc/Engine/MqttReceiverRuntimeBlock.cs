/*
 * Turns MQTT messages from the shared data hub client into values on the block's data output
 * ports. The MqttValuesSetup property maps each topic to a port identifier and republishes the
 * topic list as the hub subscription. Each received message goes by topic to the output port named
 * by the prefix plus that identifier, where it is decoded as UTF-8 and parsed. The hub handler is
 * attached in the constructor and detached in OnDestroy. RunInternal does nothing, since values
 * arrive only through messages.
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using Torverex.Base;
    using Torverex.Base.Protection;
    using Torverex.DistributedData;
    using Torverex.DistributedData.NetFramework;

    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public sealed class MqttReceiverRuntimeBlock : RuntimeBlock
    {
        private readonly DataHubClient _instanceRepositoryPool = IoC.Get<DataHubClient>();
        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
        /// <summary>
        /// This topic-to-identifier map is rebuilt in full on every MqttValuesSetup change and read
        /// by the hub event handler.
        /// </summary>
        private readonly Dictionary<string, string> _topicToPortId = new Dictionary<string, string>();

        public MqttReceiverRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, MqttReceiverBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _instanceRepositoryPool.MqttMessageReceived += OnMqttMessageReceived;
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == MqttReceiverBlock.MqttValuesSetup)
            {
                var mqttSettings = this.GetPropertyValue(MqttReceiverBlock.MqttValuesSetup);

                UpdateMqttItems(mqttSettings);
            }
        }

        protected override void OnDestroy()
        {
            // Detaching here stops a destroyed block from receiving hub messages and from being
            // kept alive through the hub's event.
            _instanceRepositoryPool.MqttMessageReceived -= OnMqttMessageReceived;
            base.OnDestroy();
        }

        private void OnMqttMessageReceived(object sender, MqttMessageReceivedEventArgs e)
        {
            // Messages are ignored unless the protection service reports the PublicNetworkAccess
            // feature.
            if (e == null || !_protectionService.Features.HasFlag(SympholightDongleFeatures.PublicNetworkAccess))
            {
                return;
            }

            var portId = GetIdByTopic(e.Topic);
            var runtimePortId = MqttReceiverBlock.OutputPortIdentifierPrefix + portId;

            var mqttMessagePayload = e.Payload;
            // Messages with no payload, or whose topic leads to no data port, are dropped without
            // a log entry.
            if (!(mqttMessagePayload is null) && GetPortById(runtimePortId) is RuntimeDataPort dataPort)
            {
                var dataAsString = Encoding.UTF8.GetString(mqttMessagePayload);

                var parseResult = dataPort?.ParseTextValue(dataAsString);
                // A payload the port cannot parse is logged together with its raw text.
                if (!parseResult.Value)
                {
                    _logbook.Error("Could not parse value: " + dataAsString + ".");
                }
            }
        }

        private string GetIdByTopic(string topic)
        {
            if (!_topicToPortId.TryGetValue(topic, out string portId))
            {
                return string.Empty;
            }

            return portId;
        }

        private void UpdateMqttItems(MqttReceiveBlockItemListModel mqttSettings)
        {
            // Null topics are skipped, and a topic listed twice makes Dictionary.Add throw
            // ArgumentException.
            _topicToPortId.Clear();

            mqttSettings.ForEach(item => {
                if (item.Topic != null)
                {
                    _topicToPortId.Add(item.Topic, item.Identifier);
                }
            });

            // The hub subscription is published from the full item list.
            _instanceRepositoryPool.PublishUpdateMqttSubscription(mqttSettings.Select(x => x.Topic));
        }
    }
}

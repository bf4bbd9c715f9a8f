/*
 * Publishes the values arriving on a workflow block's prefixed input data ports to MQTT topics
 * through a DataHubClient taken from IoC. A settings property supplies a list of
 * identifier/topic/retain entries, and each change rebuilds the dictionary that maps a port
 * identifier, with the prefix stripped, to an MqttPortItem. When a value arrives, the item is
 * looked up, the value is encoded as text or JSON and published, and the item is marked as
 * published. When a port is removed, the block is destroyed, or a settings change drops or alters
 * an entry, topics already published can be cleared by publishing an empty retained message. The
 * dictionary is read and replaced under one lock object.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.DistributedData.NetFramework;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Globalization;


namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    public class MqttSenderRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Client that every publish goes through; it is resolved from IoC once per block instance,
        /// when the block is constructed.
        /// </summary>
        private readonly DataHubClient _instanceRepositoryPool =
            IoC.Get<DataHubClient>();

        /// <summary>
        /// Keyed by the port identifier without the input prefix, matching the Identifier of each
        /// settings entry. It is guarded by _accessLock, and UpdateMqttItems replaces its whole
        /// content.
        /// </summary>
        private readonly Dictionary<string, MqttPortItem> _portIdToTopics = new Dictionary<string, MqttPortItem>();
        private readonly object _accessLock = new object();
        /// <summary>
        /// Cached so that RunInternal and OnPortRemoved can strip the prefix with Substring; the
        /// remainder is the dictionary key.
        /// </summary>
        private readonly int _inputPortIdentifierPrefixLength = MqttSenderBlock.InputPortIdentifierPrefix.Length;

        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

        public MqttSenderRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
            Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance) : base(owner, notifyInitialized, MqttSenderBlock.Type, blockId,
            designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
        
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator,
            out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Only data ports whose identifier starts with the input prefix, matched ordinally at
            // position 0, are published. Any other initiator falls through, and the run still
            // reports success.
            if (initiator is RuntimeDataPort dataPort
                && dataPort.PortDescriptor.Identifier.IndexOf(MqttSenderBlock.InputPortIdentifierPrefix, StringComparison.Ordinal) == 0)
            {
                // The license feature is checked on every matching input, so the block throws on
                // each incoming value while the flag is missing, not just once at setup.
                if (!_protectionService.Features.HasFlag(SympholightDongleFeatures.HttpClient))
                    throw new Exception($"For usage of the '{MqttSenderBlock.Type.DisplayName}' block you need the related feature licenses.");

                var portIdentifier = dataPort.PortDescriptor.Identifier.Substring(_inputPortIdentifierPrefixLength);

                // Ports with no settings entry, or whose entry has an empty or whitespace topic,
                // are skipped without error.
                if (GetTopicByIdentifier(portIdentifier, out var portItem))
                {
                    SendMqttData(portItem.Topic, portItem.IsRetain, dataPort);
                    // Set even when nothing was actually sent, such as a null value without retain
                    // or a value that encodes to zero bytes. The clear logic in OnPortRemoved,
                    // OnDestroy and UpdateMqttItems depends on this flag.
                    portItem.IsPublished = true;
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            
            if (property.Descriptor == MqttSenderBlock.MqttValuesSetup)
            {
                // The full list is read from the property and rebuilt on every change rather than
                // patched.
                var mqttSettings = GetPropertyValue<MqttSendBlockItemListModel, MqttSendBlockItemListModel>(MqttSenderBlock.MqttValuesSetup);

                UpdateMqttItems(mqttSettings);
            }
        }
        
        protected override void OnPortRemoved(RuntimePort port)
        {
            if (port is RuntimeDataPort dataPort)
            {
                var portIdentifier = dataPort.PortDescriptor.Identifier.Substring(_inputPortIdentifierPrefixLength);

                // A removed port clears its topic only if something was published for it. The
                // clear is always sent with retain set, whatever the entry's IsRetain value.
                if (GetTopicByIdentifier(portIdentifier, out var portItem)
                    && portItem.IsPublished)
                {
                    SendMqttData(portItem.Topic, true, null);
                }
            }
            
            base.OnPortRemoved(port);
        }

        protected override void OnDestroy()
        {
            // Each published topic gets an empty retained message before teardown. Holding the
            // lock keeps a concurrent settings update from replacing the dictionary during the
            // iteration.
            lock (_accessLock)
            {
                foreach (var keyValuePair in _portIdToTopics)
                {
                    if(keyValuePair.Value.IsPublished)
                        SendMqttData(keyValuePair.Value.Topic, true, null);
                }
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Publishes the port's current value to the topic. With no port or a null value, an empty
        /// payload is published only when retain is true, which is how a retained message is
        /// cleared; otherwise nothing is sent.
        /// </summary>
        private void SendMqttData(string topic, bool retain, RuntimeDataPort dataPort)
        {
            if (dataPort?.CurrentValue != null)
            {
                var currentValue = dataPort.CurrentValue;
                var currentType = dataPort.CurrentValue.GetType();

                // Value types and strings are sent as plain text, and formattable ones use the
                // invariant culture, so a double 1.5 becomes "1.5" whatever the machine's culture.
                // Any other reference type is serialized to JSON with System.Text.Json defaults.
                var isSimpleType = currentType.IsValueType || typeof(string) == currentType;
                var isFormattable = typeof(IFormattable).IsAssignableFrom(currentType);

                // basic "text representation"
                var sendData = isSimpleType
                    ? Encoding.UTF8.GetBytes(isFormattable ? ((IFormattable)currentValue).ToString(null, CultureInfo.InvariantCulture) : currentValue.ToString())
                    : Encoding.UTF8.GetBytes(JsonSerializer.Serialize(currentValue));

                // An empty string encodes to zero bytes, so it publishes nothing instead of
                // sending an empty payload.
                if (sendData.Length > 0)
                    _instanceRepositoryPool.PublishToMqttRetain(topic, sendData, retain);
            }
            else if (retain)
            {
                _instanceRepositoryPool.PublishToMqttRetain(topic, Array.Empty<byte>(), true);
            }
        }

        /// <summary>
        /// Returns true only when an entry exists and its topic is not blank. On false, portItem
        /// may still hold the blank-topic entry, so callers must check the return value.
        /// </summary>
        private bool GetTopicByIdentifier(string identifier, out MqttPortItem portItem)
        {
            lock (_accessLock)
            {
                if (_portIdToTopics.TryGetValue(identifier, out portItem) &&
                    !string.IsNullOrWhiteSpace(portItem.Topic))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Update the topics
        /// </summary>
        /// <remarks>
        /// The general process is to:
        ///     1.  Take the current list of topic/port pairs, referred to as "old" pairs.
        ///     2.  Replace that list with the incoming list of topic/port pairs, referred to as "new" pairs.
        ///     3.  Calculate the list of "lost" topics, which are old pairs that disappear or change from the new list.
        ///         We want to reset messages sent with retain set, as they are now "lost."
        /// </remarks>
        private void UpdateMqttItems(MqttSendBlockItemListModel mqttSettings)
        {
            // Create the dictionary of new topics
            var newPortItems = new Dictionary<string, MqttPortItem>();
            foreach (var sendBlockModel in mqttSettings)
                newPortItems[sendBlockModel.Identifier] = new MqttPortItem(sendBlockModel.Topic, sendBlockModel.IsRetain, false);

            // A set, so a topic shared by several lost entries is cleared only once.
            var removedRetainedTopics = new HashSet<string>();

            lock (_accessLock)
            {
                foreach (var topicsKeyValuePair in _portIdToTopics)
                {
                    // Example: an old entry published retained on topic "a" and a new entry on "a"
                    // without retain clears "a", and the new item starts unpublished. If topic and
                    // retain are kept, IsPublished carries over. A changed topic clears the old
                    // topic even when it was not retained.
                    if (newPortItems.TryGetValue(topicsKeyValuePair.Key, out var newPort))
                    {
                        // Transferring changed port with retained messages or topic changed
                        if (topicsKeyValuePair.Value.IsPublished &&
                            ((topicsKeyValuePair.Value.IsRetain && !newPort.IsRetain) ||
                             (topicsKeyValuePair.Value.Topic != newPort.Topic)))
                        {
                            removedRetainedTopics.Add(topicsKeyValuePair.Value.Topic);
                        }
                        else
                        {
                            newPort.IsPublished = topicsKeyValuePair.Value.IsPublished;
                        }
                    }
                    else
                    {
                        // The port disappears, so send a clear message, if the port was retained
                        if (topicsKeyValuePair.Value.IsRetain && topicsKeyValuePair.Value.IsPublished)
                        {
                            removedRetainedTopics.Add(topicsKeyValuePair.Value.Topic);
                        }
                    }
                }

                // The old items are discarded; IsPublished is carried over only for ports whose
                // retained message was not cleared above.
                _portIdToTopics.Clear();
                foreach (var newPortItem in newPortItems) _portIdToTopics.Add(newPortItem.Key, newPortItem.Value);
            }

            // The clears run after the lock is released, when the dictionary already holds the new
            // entries.
            foreach (var topic in removedRetainedTopics)
                SendMqttData(topic, true, null);
        }
    }

    /// <summary>
    /// Mutable state for each entry: the target topic, whether values are published retained, and
    /// whether anything has been sent for it since the entry was created or carried over.
    /// </summary>
    internal class MqttPortItem
    {
        public string Topic;
        public bool IsRetain;
        public bool IsPublished;

        public MqttPortItem(string topic, bool isRetain, bool isPublished) 
        {
            Topic = topic;
            IsRetain = isRetain;
            IsPublished = isPublished;
        }
    }

    /// <summary>
    /// Builds a new MqttSenderRuntimeBlock on each call, for blocks of MqttSenderBlock.Type.
    /// </summary>
    public class MqttSenderRuntimeBlockFactory : RuntimeBlockFactory
    {
        public MqttSenderRuntimeBlockFactory() : base(MqttSenderBlock.Type) { }

        internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new MqttSenderRuntimeBlock(owner, notifyInitialized, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance);
        }
    }
}

/*
 * Keeps recycled scene-recall and level messages so they can be reused instead of newly allocated.
 * Rent takes a message from a concurrent queue when one is there and overwrites its layer-2 fields
 * with the new values. When the queue is empty it constructs a new message and passes the pool
 * itself along. Release puts a message back without clearing or checking it, and the queues have
 * no size limit.
 */
using System.Collections.Concurrent;

namespace Torverex.Devices.ENet.Protocol
{
    internal sealed class SceneRecallENetMessageLayer2Pool
    {
        private readonly ConcurrentQueue<SceneRecallENetMessage> _pool = new ConcurrentQueue<SceneRecallENetMessage>();

        public SceneRecallENetMessage Rent(MessageLayer1ENet layer1, RemoteDeviceIdentifier sourceIdentifier, byte[] sceneContent, byte[] optionalInfo, uint layer1Sequence, uint layer2Sequence, RemoteDeviceType sourceDeviceType, ENetDeviceId sourceDeviceId, ENetDeviceId destinationDeviceId, byte sourceLinkIndex, byte destinationLinkIndex, ushort sourceModel, ushort destinationModel, ushort transition, ushort sceneID, ushort area, ushort group, byte busID, byte centralDeviceArea, uint ramping)
        {
            // TryDequeue hands each waiting message to at most one concurrent caller and returns
            // false on an empty queue, leaving message null so the fallback below builds a new
            // one.
            if (_pool.TryDequeue(out var message))
            {
                // The cast assumes a reused message wraps a SceneRecallENetMessageLayer2 and
                // throws InvalidCastException otherwise; the arrays are stored by reference, not
                // copied.
                var layer2 = (SceneRecallENetMessageLayer2)message.ENet2Message;
                layer2.MessageLayer1 = layer1;
                layer2.SourceIdentifier = sourceIdentifier;
                layer2.Layer2Sequence = layer2Sequence;
                layer2.SourceDeviceId = sourceDeviceId;
                layer2.DestinationDeviceId = destinationDeviceId;
                layer2.Layer1Sequence = layer1Sequence;
                layer2.SourceDeviceType = sourceDeviceType;
                layer2.SceneContent = sceneContent;
                layer2.OptionalInfo = optionalInfo;
                layer2.SourceLinkIndex = sourceLinkIndex;
                layer2.DestinationLinkIndex = destinationLinkIndex;
                layer2.SourceModel = sourceModel;
                layer2.DestinationModel = destinationModel;
                layer2.Ramping = ramping;
                layer2.TransitionTime = transition;
                layer2.SceneID = sceneID;
                layer2.Area = area;
                layer2.Group = group;
                layer2.BusID = busID;
                layer2.CentralDeviceArea = centralDeviceArea;
            }

            // A reused message makes the left side non-null and is returned; only on an empty
            // queue does this allocate, with the arguments in the constructor's order, which
            // differs from Rent's order.
            return message ?? new SceneRecallENetMessage(this, layer1, sourceIdentifier, sceneContent, optionalInfo, layer1Sequence, layer2Sequence, sourceDeviceType, sourceDeviceId, destinationDeviceId, sourceLinkIndex, destinationLinkIndex, sourceModel, destinationModel, transition, sceneID, area, group, busID, centralDeviceArea, ramping);
        }

        public void Release(SceneRecallENetMessage message)
        {
            // The message is queued as is; its old field values remain until the next Rent
            // overwrites them.
            _pool.Enqueue(message);
        }
    }

    internal sealed class LevelENetMessageLayer2Pool
    {
        private readonly ConcurrentQueue<LevelENetMessage> _pool = new ConcurrentQueue<LevelENetMessage>();


        public LevelENetMessage Rent(MessageLayer1ENet layer1, RemoteDeviceIdentifier sourceIdentifier, byte[] levelArray, ushort sourceModel, ushort destinationModel, ushort area, uint layer2Sequence, RemoteDeviceType sourceDeviceType, ushort busID, byte sourceLinkIndex, byte destinationLinkIndex, ENetDeviceId destinationDeviceId, uint ramping)
        {
            if (_pool.TryDequeue(out var message))
            {
                // Fewer fields are set here than in the scene-recall pool, because this Rent takes
                // no source device id, layer-1 sequence, scene or group values.
                var layer2 = (LevelENetMessageLayer2)message.ENet2Message;
                layer2.MessageLayer1 = layer1;
                layer2.SourceIdentifier = sourceIdentifier;
                layer2.Layer2Sequence = layer2Sequence;
                layer2.DestinationDeviceId = destinationDeviceId;
                layer2.SourceDeviceType = sourceDeviceType;
                layer2.LevelChangeContent = levelArray;
                layer2.SourceLinkIndex = sourceLinkIndex;
                layer2.DestinationLinkIndex = destinationLinkIndex;
                layer2.SourceModel = sourceModel;
                layer2.DestinationModel = destinationModel;
                layer2.Ramping = ramping;
                layer2.Area = area;
                layer2.BusID = busID;
            }

            // Same fallback as the scene-recall pool: a new LevelENetMessage is built only when no
            // released one could be dequeued.
            return message ?? new LevelENetMessage(this, layer1, sourceIdentifier, levelArray, sourceModel, destinationModel, area, layer2Sequence, sourceDeviceType, busID, sourceLinkIndex, destinationLinkIndex, destinationDeviceId, ramping);
        }

        public void Release(LevelENetMessage message)
        {
            // Queued without reset; the same instance comes back from a later Rent with its fields
            // overwritten there.
            _pool.Enqueue(message);
        }
    }
}

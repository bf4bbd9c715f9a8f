using System;
using Torverex.DistributedData;
using Torverex.Devices.Contracts.Internal.eDMX;

namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// This class serves as an interface between the world of the renderer and the world of the distributed schedule.
    /// </summary>
    internal sealed class DmxProcessor : IDmxProcessor, IDisposable
    {
        private readonly ArtNetUniverseRepositorySympholight _artNetUniverseRepository;
        private readonly StreamingAcnUniverseRepositorySympholight _streamingAcnUniverseRepository;
        private Guid[] _addedOrRemoved;

        /// <summary>
        /// Creates an instance of the DmxProcessor class.
        /// </summary>
        public DmxProcessor(ArtNetUniverseRepositorySympholight artNetUniverseRepository, StreamingAcnUniverseRepositorySympholight streamingAcnUniverseRepository)
        {
            _artNetUniverseRepository = artNetUniverseRepository;
            _streamingAcnUniverseRepository = streamingAcnUniverseRepository;
            // Dispose must remove these three subscriptions again.
            _artNetUniverseRepository.Owner.ClientOnlineInformationReceived += OnClientOnlineInformationReceived;
            _artNetUniverseRepository.DmxRenderingOutputDevicesChanged += OnDmxRenderingOutputDevicesChanged;
            _streamingAcnUniverseRepository.DmxRenderingOutputDevicesChanged += OnDmxRenderingOutputDevicesChanged;
        }

        /// <summary>
        /// Schedules the DMX values for transmission at the specified output time.
        /// </summary>
        public bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, Guid[] universeIds)
        {
            // If there are no universes registered, there is no need to carry out the other actions.
            if ((_artNetUniverseRepository.Objects.Count == 0) && (_streamingAcnUniverseRepository.Objects.Count == 0))
            {
                return true;
            }

            // Null tells the repository that the universe set is unchanged since the last call.
            Guid[] addedOrRemoved = null;

            // This compares references, not contents. A new array with equal entries counts as a
            // change, and the same array instance counts as unchanged even if its entries were
            // altered.
            if (_addedOrRemoved != universeIds)
            {
                addedOrRemoved = universeIds;
                _addedOrRemoved = universeIds;
            }

            _artNetUniverseRepository.OnDmxRenderingOutputDevicesChanged(addedOrRemoved, dmxData, outputTime, frameId);
            return true;
        }

        /// <summary>
        /// Renders the universes that had entries scheduled for the specified frameId.
        /// </summary>
        public void FinalizeUpdates(long outputTime, uint frameId)
        {
        }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            _artNetUniverseRepository.Owner.ClientOnlineInformationReceived -= OnClientOnlineInformationReceived;
            _artNetUniverseRepository.DmxRenderingOutputDevicesChanged -= OnDmxRenderingOutputDevicesChanged;
            _streamingAcnUniverseRepository.DmxRenderingOutputDevicesChanged -= OnDmxRenderingOutputDevicesChanged;
        }

        /// <summary>
        /// This event handler is called when client information is received from a DataHub.
        /// </summary>
        private void OnClientOnlineInformationReceived(object _, DataHubClientOnlineEventArgs e)
        {
            // Only newly connected clients whose instance type contains this text force a resend.
            // String.Contains compares ordinally and is case-sensitive.
            if (e.IsNewlyConnected)
            {
                if (e.InstanceType.Contains("Sympholight.rend"))
                {
                    // Clearing the cached array makes the next ScheduleUpdate pass universeIds
                    // again, even if it is the same instance.
                    _addedOrRemoved = null;
                }
            }
        }

        /// <summary>
        /// This event handler is called when the univereses called for transmission change.
        /// </summary>
        private void OnDmxRenderingOutputDevicesChanged(object _, EventArgs e)
        {
            // Any change to the output devices forces the next frame to send the universe list
            // again.
            _addedOrRemoved = null;
        }
    }
}

/*
 * Forwards DMX frames to the Art-Net universe repository and passes the universe id array only
 * when it differs by reference from the one last passed. The cached array is cleared when a
 * controller service newly connects or when either repository reports a mapping change, so the
 * next frame sends the ids again. Event handlers are attached in the constructor and detached in
 * Dispose.
 */
using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.eDMX;
using Torverex.DistributedData;

namespace Torverex.Sympholight.EDmx
{
    internal sealed class EDmxProcessor : IDmxProcessor
    {
        private readonly ArtNetUniverseRepositorySympholight _artNetUniverseRepository;

        private readonly StreamingAcnUniverseRepositorySympholight _streamingAcnUniverseRepository;

        /// <summary>
        /// The last id array passed on; null forces the next ScheduleUpdate to send ids.
        /// </summary>
        private Guid[] _currentUniverseIds;

        public EDmxProcessor(
            ArtNetUniverseRepositorySympholight artNetUniverseRepository,
            StreamingAcnUniverseRepositorySympholight streamingAcnUniverseRepository)
        {
            _artNetUniverseRepository = artNetUniverseRepository;
            _streamingAcnUniverseRepository = streamingAcnUniverseRepository;
            _artNetUniverseRepository.Owner.ClientOnlineInformationReceived += HandleDataPoolClientOnlineInformationReceived;
            _artNetUniverseRepository.UniverseMappingChanged += HandleReloadUniverseMappingRequested;
            _streamingAcnUniverseRepository.UniverseMappingReloaded += HandleReloadUniverseMappingRequested;
        }

        public bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, Guid[] universeIds)
        {
            // With no universes in either repository, the frame is dropped but still reported as
            // scheduled.
            if (_artNetUniverseRepository.Objects.Count == 0 && _streamingAcnUniverseRepository.Objects.Count == 0) return true;

            Guid[] tempUniverseIds = null;
            // This is a reference comparison, so a new array with equal contents is still sent.
            if (_currentUniverseIds != universeIds)
            {
                tempUniverseIds = universeIds;
                _currentUniverseIds = universeIds;
            }

            // tempUniverseIds is null unless the ids changed; the frame data is always passed.
            _artNetUniverseRepository.SetDmxValuesRemoteInvocable(tempUniverseIds, dmxData, outputTime, frameId);

            return true;
        }

        public void FinalizeUpdates(long outputTime, uint frameId)
        {
        }

        public void Dispose()
        {
            // These detach the same three handlers attached in the constructor, so the singleton
            // repositories stop calling this processor.
            _artNetUniverseRepository.Owner.ClientOnlineInformationReceived -= HandleDataPoolClientOnlineInformationReceived;
            _artNetUniverseRepository.UniverseMappingChanged -= HandleReloadUniverseMappingRequested;
            _streamingAcnUniverseRepository.UniverseMappingReloaded -= HandleReloadUniverseMappingRequested;
        }

        private void HandleDataPoolClientOnlineInformationReceived(object sender, DataHubClientOnlineEventArgs e)
        {
            // Only newly connected clients whose instance type contains "Controller Service" reset
            // the cache.
            if (!e.IsNewlyConnected || !e.InstanceType.Contains("Controller Service")) return;
            _currentUniverseIds = null;
        }

        private void HandleReloadUniverseMappingRequested(object sender, EventArgs e)
        {
            _currentUniverseIds = null;
        }
    }
}

/*
 * Rebuilds the Streaming ACN universe repository from a saved version-1
 * PersistentStreamingAcnModel. Every saved mapping becomes one CreateUniverse call between
 * StartBulkUpdate and EndBulkUpdate. Each Destination text is parsed into an IP address where
 * possible. Incremental updates are not offered.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Sympholight.EDmx;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    internal class PersistentStreamingAcnModelReader : IPersistentModelReader
    {
        private readonly StreamingAcnUniverseRepositorySympholight _streamingAcnUniverseRepository;

        public const int PersistentModelVersion = 1;

        public PersistentStreamingAcnModelReader(StreamingAcnUniverseRepositorySympholight streamingAcnUniverseRepository)
        {
            _streamingAcnUniverseRepository = streamingAcnUniverseRepository ?? throw new ArgumentNullException("streamingAcnUniverseRepository");
        }

        public Type GetEditableModelType()
        {
            return typeof(StreamingAcnUniverseRepositorySympholight);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentStreamingAcnModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var persistentStreamingAcnModel = persistentModel as PersistentStreamingAcnModel;
            // A model of another type or version is rejected with false, and the repository is
            // left unchanged.
            if (persistentStreamingAcnModel == null || persistentStreamingAcnModel.Version != PersistentModelVersion)
                return false;

            _streamingAcnUniverseRepository.StartBulkUpdate();
            foreach (var persistentUniverseConfiguration in persistentStreamingAcnModel.UniverseMappings)
            {
                IPAddress destination;
                _streamingAcnUniverseRepository.CreateUniverse(persistentUniverseConfiguration.StreamingAcnUniverse,
                                                                persistentUniverseConfiguration.UniverseId,
                                                                IPAddress.TryParse(persistentUniverseConfiguration.Destination, out destination) ? destination : null,
                                                                persistentUniverseConfiguration.UseCredit);
            }
            _streamingAcnUniverseRepository.EndBulkUpdate();
            return true;
        }

        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            // Always returns false; only a full load is offered.
            return false;
        }
    }
}

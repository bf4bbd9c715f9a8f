/*
 * Captures the Streaming ACN universe repository as a version-1 PersistentStreamingAcnModel.
 * SaveToPersistentModel writes one configuration per repository object, in enumeration order, for
 * PersistentStreamingAcnModelReader to replay.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Sympholight.EDmx;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    internal sealed class PersistentStreamingAcnModelWriter : IPersistentModelWriter
    {
        private readonly StreamingAcnUniverseRepositorySympholight _streamingAcnUniverseRepository;

        public const int PersistentModelVersion = 1;

        public PersistentStreamingAcnModelWriter(StreamingAcnUniverseRepositorySympholight streamingAcnUniverseRepository)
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

        public IPersistentModel SaveToPersistentModel()
        {
            // The list starts empty, so the saved list is never null, even when there are no
            // objects.
            var persistentModel = new PersistentStreamingAcnModel
            {
                Version = PersistentModelVersion,
                UniverseMappings = new List<PersistentStreamingAcnUniverseConfiguration>()
            };
            foreach (var mapping in _streamingAcnUniverseRepository.Objects)
            {
                persistentModel.UniverseMappings.Add(new PersistentStreamingAcnUniverseConfiguration
                {
                    StreamingAcnUniverse = mapping.UniverseId.Value,
                    UseCredit = mapping.UseCredit.Value,
                    UniverseId = mapping.SympholightUniverse.Value,
                    Destination = mapping.UnicastIp.Value == 0
                                      ? null
                                      : new System.Net.IPAddress(mapping.UnicastIp.Value).ToString()
                });
            }
            return persistentModel;
        }
    }
}

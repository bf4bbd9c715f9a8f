/*
 * Captures the Art-Net universe repository as a version-1 PersistentArtNetModel for saving.
 * SaveToPersistentModel walks the repository's Objects in enumeration order and writes one
 * configuration entry per object. PersistentArtNetModelReader later turns each entry back into a
 * CreateUniverse call.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Sympholight.EDmx;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    internal sealed class PersistentArtNetModelWriter : IPersistentModelWriter
    {
        private readonly ArtNetUniverseRepositorySympholight _artNetModel;

        public const int PersistentModelVersion = 1;

        public PersistentArtNetModelWriter(ArtNetUniverseRepositorySympholight artNetModel)
        {
            _artNetModel = artNetModel ?? throw new ArgumentNullException("artNetModel");
        }

        public Type GetEditableModelType()
        {
            return typeof(ArtNetUniverseRepositorySympholight);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentArtNetModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public IPersistentModel SaveToPersistentModel()
        {
            // The list starts empty, so the saved list is never null, even when there are no
            // objects.
            var persistentModel = new PersistentArtNetModel
                                  {
                                      Version = PersistentModelVersion,
                                      UniverseMappings = new List<PersistentArtNetUniverseConfiguration>()
                                  };
            foreach (var mapping in _artNetModel.Objects)
            {
                persistentModel.UniverseMappings.Add(new PersistentArtNetUniverseConfiguration
                                                     {
                                                         ArtNetUniverse = mapping.UniverseId.Value,
                                                         Destination = new System.Net.IPAddress(mapping.UnicastIp.Value).ToString(),
                                                         UseCredit = mapping.UseCredit.Value,
                                                         UniverseId = mapping.SympholightUniverse.Value
                                                     });
            }
            return persistentModel;
        }
    }
}

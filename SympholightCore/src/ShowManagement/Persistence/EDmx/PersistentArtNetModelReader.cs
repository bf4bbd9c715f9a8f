/*
 * Rebuilds the Art-Net universe repository from a saved version-1 PersistentArtNetModel. Each
 * saved mapping whose Destination text parses as an IP address becomes one CreateUniverse call,
 * and all of these calls fall between StartBulkUpdate and EndBulkUpdate. Loading reports true even
 * when some mappings were skipped, and incremental updates are not offered.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Sympholight.EDmx;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    internal class PersistentArtNetModelReader : IPersistentModelReader
    {
        private readonly ArtNetUniverseRepositorySympholight _artNetModel;

        public const int PersistentModelVersion = 1;

        public PersistentArtNetModelReader(ArtNetUniverseRepositorySympholight artNetModel)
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

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var artNetModel = persistentModel as PersistentArtNetModel;
            if (artNetModel == null || artNetModel.Version != PersistentModelVersion)
                return false;

            _artNetModel.StartBulkUpdate();
            foreach (var universeMapping in artNetModel.UniverseMappings)
            {
                IPAddress destination;
                if (IPAddress.TryParse(universeMapping.Destination, out destination))
                {
                    _artNetModel.CreateUniverse(universeMapping.ArtNetUniverse, universeMapping.UniverseId, destination, universeMapping.UseCredit);
                }
            }
            _artNetModel.EndBulkUpdate();
            return true;
        }

        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            // Always false, because this model can only be loaded whole.
            return false;
        }
    }
}

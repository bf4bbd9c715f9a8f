/*
 * Restores distributed data from a persisted model by pushing each stored repository that has an
 * object list into the DataHubClient given to the constructor. LoadFromPersistentModel accepts
 * only a version-1 PersistentDistributedDataStorage, decodes each object's Base64 property text
 * into bytes, and hands each repository to the client in one call. UpdateFromPersistentModel runs
 * the same load.
 */
using System;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.DistributedData.NetFramework;

namespace SympholightCore.ShowManagement.Persistence.DistributedData
{
  internal class PersistentDistributedDataReader : IPersistentModelReader
  {
    public const int PersistentModelVersion = 1;
    private readonly DataHubClient _dataHubClient;

    public PersistentDistributedDataReader(DataHubClient dataHubClient)
    {
      _dataHubClient = dataHubClient ?? throw new ArgumentNullException(nameof(dataHubClient));
    }

    public Type GetEditableModelType()
    {
      return typeof(DataHubClient);
    }

    public Type GetPersistentModelType()
    {
      return typeof(PersistentDistributedDataStorage);
    }

    public int GetPersistentModelVersion()
    {
      return PersistentModelVersion;
    }

    public bool LoadFromPersistentModel(IPersistentModel persistentModel)
    {
      var storage = persistentModel as PersistentDistributedDataStorage;
      // A model of another type, or a version other than 1, returns false before the client is
      // touched.
      if (storage == null || storage.Version != PersistentModelVersion)
        return false;

      // A storage with no repository list counts as a successful, empty load.
      if (storage.Repositories == null)
        return true;

      for (var i = 0; i < storage.Repositories.Count; i++)
      {
        var repository = storage.Repositories[i];
        if (repository.Objects == null) continue;
        // These are parallel arrays: index j in types, identifiers and properties describes the
        // same object.
        var types = new string[repository.Objects.Count];
        var identifiers = new string[repository.Objects.Count];
        var properties = new byte[repository.Objects.Count][];
        for (var j = 0; j < repository.Objects.Count; j++)
        {
          var @object = repository.Objects[j];
          types[j] = @object.Type;
          identifiers[j] = @object.Identifier;
          // Invalid Base64 throws FormatException, which ends the load with the earlier
          // repositories already distributed.
          properties[j] = Convert.FromBase64String(@object.Properties);
        }
        _dataHubClient.DistributeObjectListSync(repository.Name, repository.Version, true, types, identifiers, properties);
      }

      return true;
    }

    public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
    {
      return LoadFromPersistentModel(persistentModel);
    }
    
  }
}

/*
 * Snapshots the data hub client's show repositories into a versioned persistent storage model.
 * SaveToPersistentModel walks the client's repositories and keeps those whose Name is in the
 * shared ShowRepositories set. For each one it records the version and every object the client
 * enumerates locally, storing each object's property bytes as Base64 text. The type getters and
 * version constant tell the persistence layer which editable and persistent model types this
 * writer pairs and which format it produces.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.DistributedData.NetFramework;

namespace SympholightCore.ShowManagement.Persistence.DistributedData
{
  public class PersistentDistributedDataWriter : IPersistentModelWriter
  {
    /// <summary>
    /// Stamped on every saved storage model and returned by GetPersistentModelVersion.
    /// </summary>
    public const int PersistentModelVersion = 1;
    private readonly DataHubClient _dataHubClient;
    /// <summary>
    /// Only repositories with these names are saved; all others are left out of the project.
    /// </summary>
    private readonly HashSet<string> _whiteList = DataHubClient.ShowRepositories;

    public PersistentDistributedDataWriter(DataHubClient dataHubClient)
    {
      // A null client is rejected here, so SaveToPersistentModel can use it without checking.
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

    public IPersistentModel SaveToPersistentModel()
    {
      // Each call builds a fresh model; a client with no matching repositories yields an empty
      // Repositories list, not null.
      var model = new PersistentDistributedDataStorage
                  {
                      Version = PersistentModelVersion,
                      Repositories = new List<PersistentDistributedRepository>()
                  };
      foreach (var repository in _dataHubClient.Repositories)
      {
        // Filters on the repository's Name but stores the dictionary key as the name; the reader
        // uses that key.
        if(_whiteList.Contains(repository.Value.Name))
        {
          var r = new PersistentDistributedRepository
                  {
                      Name = repository.Key,
                      Version = repository.Value.Version,
                      Objects = new List<PersistentDistributedObject>()
                  };
          model.Repositories.Add(r);
          // The returned arrays are parallel and indexed together below.
          _dataHubClient.EnumerateObjectListLocally(repository.Value, out var types, out var identifiers,
                                                    out var properties);
          for (var i = 0; i < types.Length; i++)
          {

            var o = new PersistentDistributedObject
                    {
                        Identifier = identifiers[i],
                        Type = types[i],
                        Properties = Convert.ToBase64String(properties[i])
                    };
            r.Objects.Add(o);
          }
          
        }
      }
      return model;
    }
  }
}

/*
 * Base for repositories of streaming ACN universes. The constructor forwards the pool, function
 * repositories and lifetime flag to DistributedRepository, together with the fixed name
 * "StreamingAcnUniverses" and CurrentVersion 1.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Dmx.StreamingAcn;

public abstract class StreamingAcnUniverseRepository<TStreamingAcnUniverseType> : DistributedRepository<TStreamingAcnUniverseType>
   where TStreamingAcnUniverseType : StreamingAcnUniverse
{
    #region Constructors

    protected StreamingAcnUniverseRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime)
        : base(instanceRepositoryPool, "StreamingAcnUniverses", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
    {
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Passed to the base constructor as this repository's version.
    /// </summary>
    public const int CurrentVersion = 1;

    #endregion Fields
}

/*
 * Base for repositories of Art-Net universes. It hands the base constructor the fixed name
 * "ArtNetUniverses" and CurrentVersion 1, along with the caller's pool, function repositories and
 * lifetime flag.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Dmx.ArtNet;

public abstract class ArtNetUniverseRepository<TArtNetUniverseType> : DistributedRepository<TArtNetUniverseType>
   where TArtNetUniverseType : ArtNetUniverse
{
    #region Constructors

    protected ArtNetUniverseRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime)
        : base(instanceRepositoryPool, "ArtNetUniverses", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
    {
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Given to the base constructor as this repository's version.
    /// </summary>
    public const int CurrentVersion = 1;

    #endregion Fields
}

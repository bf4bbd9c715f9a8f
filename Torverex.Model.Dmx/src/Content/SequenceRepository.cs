/*
 * Base for sequence repositories. It passes the fixed name "Sequences" and CurrentVersion 1 to
 * DistributedRepository, together with the caller's pool, function repositories and lifetime flag.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Dmx.Content;

public abstract class SequenceRepository<TSequenceType> : DistributedRepository<TSequenceType>
   where TSequenceType : Sequence
{
    #region Constructors

    protected SequenceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime)
        : base(instanceRepositoryPool, "Sequences", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
    {
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Sent to the base constructor as the repository version.
    /// </summary>
    public const int CurrentVersion = 1;

    #endregion Fields
}

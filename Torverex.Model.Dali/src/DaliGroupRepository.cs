/*
 * Abstract base for repositories of DaliGroup-derived objects. It fixes the repository name
 * "DaliGroups" and the version CurrentVersion, and passes the pool, function repositories and
 * lifetime flag to the base unchanged.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Dali
{
    public abstract class DaliGroupRepository<TDaliGroupType> : DistributedRepository<TDaliGroupType>
        where TDaliGroupType : DaliGroup
    {
        #region Protected Constructors
        public const int CurrentVersion = 1;
        protected DaliGroupRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime)
            : base(instanceRepositoryPool, "DaliGroups", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
        {
        }
        #endregion
    }
}
